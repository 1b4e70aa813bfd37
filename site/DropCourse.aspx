<%@ Page Language="C#" Inherits="StudentCenter.DropCourseCGI" %>
