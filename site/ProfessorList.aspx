<%@ Page Language="C#" Inherits="StudentCenter.ProfessorListCGI" %>
