<%@ Page Language="C#" Inherits="StudentCenter.CourseListCGI" %>
