<%@ Page Language="C#" AutoEventWireup="false" Inherits="Fileupload.WebForm2" %>
<html>
<head>
  <meta http-equiv="refresh" content="2" />
  <title>Upload progress</title>
</head>
<body>
  <p>Progress: <asp:Label id="lblPerCentage" runat="server" />%</p>
  <p>Total bytes: <asp:Literal id="littotallen" runat="server" /></p>
  <p>Bytes received: <asp:Literal id="litcontent" runat="server" /></p>
  <p>Transfer rate: <asp:Literal id="litTrasRate" runat="server" /> bytes/s</p>
  <p>Rate: <asp:Literal id="litTransferRate" runat="server" /> bytes/s</p>
  <p>Time required: <asp:Literal id="litTimeRequired" runat="server" /> s</p>
  <p>Time left: <asp:Literal id="litTimeLeft" runat="server" /> s (<asp:Literal id="litMinite" runat="server" /> min <asp:Literal id="litSeconds" runat="server" /> s)</p>
  <p>Stage: <asp:Literal id="litInformation" runat="server" /></p>
  <p>File: <asp:Literal id="litCurFileName" runat="server" /></p>
  <p>Started: <asp:Literal id="litStartTime" runat="server" /></p>
</body>
</html>
