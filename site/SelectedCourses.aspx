<%@ Page Language="C#" Inherits="StudentCenter.SelectedCoursesCGI" %>
