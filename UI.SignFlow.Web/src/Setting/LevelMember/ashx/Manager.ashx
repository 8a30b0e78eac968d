<%@ WebHandler Language="C#" Class="UI.SignFlow.Web.Setting.LevelMember.ashx.Manager" %>
