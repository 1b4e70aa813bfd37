<%@ Page Language="C#" Inherits="StudentCenter.ProfessorCourseListCGI" %>
