<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI.SignFlow.Web.Procs.SyncExpense.Default" %>
