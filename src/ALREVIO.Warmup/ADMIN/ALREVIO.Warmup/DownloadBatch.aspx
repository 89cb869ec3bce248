<%@ Assembly Name="ALREVIO.Warmup" %>
<%@ Page Language="C#" Inherits="ALREVIO.Warmup.DownloadBatch" %>
