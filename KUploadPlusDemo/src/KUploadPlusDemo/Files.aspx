<%@ Page Language="C#" AutoEventWireup="false" Inherits="KUploadPlusDemo.Files" %>
<html>
<body>
  <form id="Form1" method="post" runat="server">
    <asp:Xml id="Xml1" runat="server" />
    <asp:Button id="but" runat="server" Text="but" />
    <input id="Button1" type="submit" value="Button1" runat="server" />
  </form>
</body>
</html>
