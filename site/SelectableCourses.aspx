<%@ Page Language="C#" Inherits="StudentCenter.SelectableCoursesCGI" %>
