<%@ Page Language="C#" Inherits="StudentCenter.DisplayNameCGI" %>
