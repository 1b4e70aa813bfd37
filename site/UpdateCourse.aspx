<%@ Page Language="C#" Inherits="StudentCenter.UpdateCourseCGI" %>
