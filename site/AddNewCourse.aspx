<%@ Page Language="C#" Inherits="StudentCenter.AddNewCourseCGI" %>
