<%@ Page Language="C#" AutoEventWireup="false" Inherits="KUploadPlusDemo.BasicUploadCB" %>
<html>
<body>
  <form id="Form1" method="post" enctype="multipart/form-data" runat="server">
    <input id="File1" type="file" name="File1" />
    <input id="Button1" type="submit" value="Upload" runat="server" />
  </form>
</body>
</html>
