<%@ Page Language="C#" Inherits="StudentCenter.UpdateProfileCGI" %>
