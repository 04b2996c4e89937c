<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="TrackIt.Application.Web.SelfService._Default" %>
