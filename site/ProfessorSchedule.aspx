<%@ Page Language="C#" Inherits="StudentCenter.ProfessorScheduleCGI" %>
