<%@ Application Inherits="VALLANIA.MvcApplication" Language="C#" %>
