<%@ Page Language="C#" Inherits="StudentCenter.NewsPageCGI" %>
