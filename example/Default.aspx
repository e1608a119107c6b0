<%@ Page Language="C#" AutoEventWireup="false" Inherits="LanraVexNews.Example.DefaultPage, Host" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Latest articles</title></head>
<body><asp:PlaceHolder ID="Pane" runat="server" /></body>
</html>
