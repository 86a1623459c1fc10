<%@ WebService Language="C#" Class="UploadService.UploadService" %>
