<%@ Control Language="C#" AutoEventWireup="true" Inherits="EvriRen.Modules.LanraVexNews.Widgets.Controls.LatestArticles.View.LatestArticlesView" %>
<asp:Literal ID="ContentLiteral" runat="server" />
