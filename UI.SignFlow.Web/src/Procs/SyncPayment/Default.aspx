<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.Procs.SyncPayment.Default" %>
