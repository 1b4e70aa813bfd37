<%@ Page Language="C#" Inherits="StudentCenter.SelectCourseCGI" %>
