<%@ Page Language="C#" Inherits="StudentCenter.LoginCGI" %>
