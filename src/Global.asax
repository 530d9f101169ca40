<%@ Application Codebehind="Global.asax.cs" Inherits="API.WebApiApplication" Language="C#" %>
