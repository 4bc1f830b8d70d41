<%@ WebService Language="C#" Class="ChgServer.ChgService, ChgServer" %>
