<%@ Application Codebehind="Global.asax.cs" Inherits="TrackIt.Application.Web.SelfService.SelfServiceMvcApplication" Language="C#" %>
