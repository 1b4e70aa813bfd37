<%@ Page Language="C#" Inherits="StudentCenter.UnreadNewsCGI" %>
