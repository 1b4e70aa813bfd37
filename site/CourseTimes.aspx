<%@ Page Language="C#" Inherits="StudentCenter.CourseTimesCGI" %>
