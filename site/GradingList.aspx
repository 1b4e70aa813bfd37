<%@ Page Language="C#" Inherits="StudentCenter.GradingListCGI" %>
