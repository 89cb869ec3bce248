<%@ Assembly Name="ALREVIO.Warmup" %>
<%@ Page Language="C#" MasterPageFile="~/_admin/admin.master" Inherits="ALREVIO.Warmup.ConfigureWarmupJob" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>

<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <h2><SharePoint:EncodedLiteral ID="EncodedLiteral1" runat="server" Text="<%$Resources:ALREVIO.Warmup,ApplicationPage_Title%>" /></h2>
  <h3><SharePoint:EncodedLiteral ID="EncodedLiteral2" runat="server" Text="<%$Resources:ALREVIO.Warmup,ApplicationPage_WebApplication_Title%>" /></h3>
  <asp:Label ID="LabelMessage" runat="server" />
  <asp:Label ID="LabelErrorMessage" runat="server" ForeColor="Red" />
  <asp:ValidationSummary ID="ValSummary" runat="server" />
  <p><SharePoint:EncodedLiteral ID="EncodedLiteral3" runat="server" Text="<%$Resources:ALREVIO.Warmup,ApplicationPage_WebApplication_Description1%>" /></p>
  <p><SharePoint:EncodedLiteral ID="EncodedLiteral4" runat="server" Text="<%$Resources:ALREVIO.Warmup,ApplicationPage_WebApplication_Description2%>" /></p>
  <table class="ms-listviewtable">
    <tr><th>Activate</th><th>Web application</th><th>Time</th><th>Search warmup</th><th>Search keyword</th><th>Event log</th></tr>
    <asp:Repeater ID="WarmupSettingsRepeater" runat="server" />
  </table>
  <p><SharePoint:EncodedLiteral ID="EncodedLiteral5" runat="server" Text="<%$Resources:ALREVIO.Warmup,ApplicationPage_WebApplication_Description3%>" /></p>
  <p>
    <SharePoint:EncodedLiteral ID="EncodedLiteral6" runat="server" Text="<%$Resources:ALREVIO.Warmup,ApplicationPage_WebApplication_Description4%>" />
    <asp:HyperLink ID="DownloadBatch" runat="server" NavigateUrl="DownloadBatch.aspx"><SharePoint:EncodedLiteral ID="EncodedLiteral7" runat="server" Text="<%$Resources:ALREVIO.Warmup,ApplicationPage_WebApplication_DownloadLink%>" /></asp:HyperLink>
  </p>
  <asp:Button ID="BtnSubmit" runat="server" Text="OK" OnClick="BtnSubmit_Click" />
  <p><asp:Label ID="ProduktVersion" runat="server" /></p>
</asp:Content>
