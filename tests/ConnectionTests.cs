/*
 * Checks connecting and disconnecting the business-logic DLC, each test loading it by name into a
 * new "Project" working context with no TestHost around it. Commands go through TestHost.Execute
 * or TestHost.Connect, and the tests assert on the return code, the return value and the
 * connection state read through IBusinessLogicConnectionHandler. The connect test needs its steps
 * in order: pre-check, connect, queries, disconnect, then the same query again, because the
 * mapping query only answers while a connection is open.
 */
using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.TcGateway.Basic;
using Xunit;

namespace Siemens.Automation.TcGateway.BusinessLogic.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void LoadedByNameAnswersUnknownCommandUnhandledAndIsResponsibleForConnect()
        {
            // The cast to ICommandTarget lets commands be sent straight to the loaded DLC, with no
            // command processor in between.
            var businessLogic = (ICommandTarget)new WorkingContext("Project").DlcManager.Load(TestHost.BusinessLogicDlc);

            // A command name it does not know comes back as Unhandled and is not thrown.
            Assert.Equal(CommandReturnCodes.Unhandled, TestHost.Execute(businessLogic, "TcGateway.BL.NoSuchCommand").ReturnCode);
            // IsResponsible answers false for the pre-check, yet executing the pre-check still
            // gives Handled, as the next test shows.
            Assert.True(businessLogic.IsResponsible(new Command("TcGateway.BL.Connect")));
            Assert.False(businessLogic.IsResponsible(new Command("TcGateway.BL.BlConnectPreCheck")));
        }

        [Fact]
        public void ConnectFillsCachesAndDisconnectClearsThem()
        {
            var businessLogic = (ICommandTarget)new WorkingContext("Project").DlcManager.Load(TestHost.BusinessLogicDlc);

            Assert.Equal(CommandReturnCodes.Handled, TestHost.Execute(businessLogic, "TcGateway.BL.BlConnectPreCheck").ReturnCode);
            var connect = TestHost.Connect(businessLogic);
            Assert.Equal(CommandReturnCodes.Handled, connect.ReturnCode);
            var connection = (IBusinessLogicConnectionHandler)businessLogic;
            Assert.True(connection.IsConnected);
            // No credentials are given to TestHost.Connect here, and the stored user then reads
            // engineer1.
            Assert.Equal("engineer1", connection.ConnectionCredentials["User"]);
            Assert.Equal(true, TestHost.Execute(businessLogic, "TcGateway.Bl.IsTcServerUTF8Enabled").ReturnValue);
            var mapping = new object[] { "TeamcenterType", "T4TiaProject" };
            Assert.NotEmpty((List<ITcAdditionalProperties>)TestHost.Execute(businessLogic, "TcGateway.Bl.GetMappingProperties", mapping).ReturnValue);

            Assert.Equal(true, TestHost.Execute(businessLogic, "TcGateway.BL.Disconnect").ReturnValue);
            Assert.False(connection.IsConnected);
            // After Disconnect the same mapping query returns null instead of a list, so the
            // mapping cached at connect was cleared.
            Assert.Null(TestHost.Execute(businessLogic, "TcGateway.Bl.GetMappingProperties", mapping).ReturnValue);
        }

        [Fact]
        public void WrongPasswordIsHandledWithErrorAndFalse()
        {
            var businessLogic = (ICommandTarget)new WorkingContext("Project").DlcManager.Load(TestHost.BusinessLogicDlc);

            var result = TestHost.Connect(businessLogic, "engineer1", "wrong");

            // A rejected login does not throw out of Execute: the result carries HandledWithError,
            // the value false and the AdapterException, and the handler stays disconnected.
            Assert.Equal(CommandReturnCodes.HandledWithError, result.ReturnCode);
            Assert.Equal(false, result.ReturnValue);
            Assert.IsType<AdapterException>(result.Exception);
            Assert.False(((IBusinessLogicConnectionHandler)businessLogic).IsConnected);
        }

        [Fact]
        public void GetConnectionStringNamesTheActiveAdaptersUiDlc()
        {
            var businessLogic = (ICommandTarget)new WorkingContext("Project").DlcManager.Load(TestHost.BusinessLogicDlc);

            var result = TestHost.Execute(businessLogic, "TcGateway.BL.GetConnectionString");

            Assert.Equal(CommandReturnCodes.Handled, result.ReturnCode);
            // No connect is needed; the answer is the full type name of the UI DLC that belongs to
            // the active adapter.
            Assert.Equal("Siemens.Automation.TcGateway.PlmServer.PlmServerConnectionUiDlc", result.ReturnValue);
        }
    }
}
