<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.MailNotify.ToFirst.Default" %>
