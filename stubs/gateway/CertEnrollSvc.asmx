<%-- Stand-in for the CA's request gateway: the SOAP endpoint CertEnrollSvc.asmx (code in CertEnrollSvc.cs). --%>
<%@ WebService Language="C#" Class="EvmeDex.GatewayStub.CertEnrollSvc, GatewayStub" %>
