<%@ Page Language="C#" Inherits="StudentCenter.DeleteCourseCGI" %>
