<%@ Control Language="C#" AutoEventWireup="true" Inherits="iSpyCentral.mobile.controls.NotConnected" %>
<div class="notconnected">
    <h3>No servers are connected</h3>
    <p>Connect iSpy to iSpy Central: in iSpy open Web Settings, enter your iSpy Central login details (username and password) and connect.</p>
</div>
