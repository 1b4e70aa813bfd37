<%@ Page Language="C#" Inherits="StudentCenter.UploadNewsCGI" %>
