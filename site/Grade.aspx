<%@ Page Language="C#" Inherits="StudentCenter.GradeCGI" %>
