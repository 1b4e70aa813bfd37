<%@ Page Language="C#" Inherits="StudentCenter.ProfileCGI" %>
