<%@ WebHandler Language="C#" Class="UI.SignFlow.Web.ashx.getTrlNum" %>
