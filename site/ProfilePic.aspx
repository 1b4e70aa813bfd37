<%@ Page Language="C#" Inherits="StudentCenter.ProfilePicCGI" %>
