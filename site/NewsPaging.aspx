<%@ Page Language="C#" Inherits="StudentCenter.NewsPagingCGI" %>
