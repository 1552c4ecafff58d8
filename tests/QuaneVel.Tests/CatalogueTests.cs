/*
 * Exercises the catalogue that an update manager builds from the device entries of its update
 * list. Each test starts from a freshly refreshed manager over its own test environment. Tests
 * read nodes by position and call each Begin/End pair synchronously by passing the Begin result
 * straight to End. Some tests edit the served files and refresh again to see the catalogue follow
 * the change. Disposing the class disposes the environment with its server, folders and settings
 * key.
 */
using System;
using System.Linq;
using PWBO.UpdateManager;
using PWID.Classes;
using PWID.Enumerations;
using PWID.Exceptions;
using PWID.Interfaces;
using PWID.Intern.Interfaces;
using System.Windows.Forms;
using Xunit;

namespace QuaneVel.Tests
{
  public class CatalogueTests : IDisposable
  {
    /// <summary>
    /// xUnit builds a new class instance for every test, so each test gets its own server port,
    /// data folder and settings key.
    /// </summary>
    private readonly clsTestEnvironment m_Env = new clsTestEnvironment();
    private readonly IQuaneVelUpdateManager m_Manager;

    public CatalogueTests()
    {
      // Refreshed asserts that the refresh succeeds, so an unreachable server fails the test here
      // rather than in its assertions.
      m_Manager = m_Env.Refreshed();
    }

    public void Dispose()
    {
      m_Env.Dispose();
    }

    /// <summary>
    /// The index is the position in the catalogue collection, which follows the served node order:
    /// 0 is the pressure transmitter and 1 the temperature transmitter.
    /// </summary>
    private IQuaneVelCatalogueNode Node(int index)
    {
      return m_Manager.UpdateCatalogue.Collection[index];
    }

    [Fact]
    public void CatalogueShowsTheNodesOfTheDtmPackagesAndFollowsARefresh()
    {
      Assert.Equal(new[] { "Pressure transmitter PT-100", "Temperature transmitter TT-200" }, m_Manager.UpdateCatalogue.Collection.Select(each => each.Name));
      IQuaneVelCatalogueNode node = Node(0);
      Assert.Equal("Example transmitters", node.Group);
      Assert.Equal("ExampleDtm", node.DTMId);
      Assert.Equal("PT-100", node.DeviceTypeId);
      Assert.Equal(new[] { "HART" }, node.RequiredProtocols.Select(protocol => protocol.Id));
      Assert.Equal(new[] { "HART", "PROFIBUS" }, node.SupportedProtocols.Select(protocol => protocol.Id));
      Assert.Equal(32, node.Icon.Width);

      // Editing the served file only changes what the server returns; the manager sees the new
      // name in Node(1) only after the following refresh.
      m_Env.Edit("main/dtm.pwupd", "Name=\"Temperature transmitter TT-200\"", "Name=\"Level transmitter LT-300\"");
      Assert.True(m_Manager.EndRefresh(m_Manager.BeginRefresh(false, null, null)));
      Assert.Equal("Level transmitter LT-300", Node(1).Name);
    }

    [Fact]
    public void IdentificationReturnsTheDataOfTheProtocolAndNothingForOthers()
    {
      IQuaneVelCatalogueNode node = Node(1);
      object raised = null;
      // The handler overwrites raised on every call, so null after the PROFIBUS request shows that
      // the event still fires when the protocol has no data.
      node.GetIdentificationInformationEvent += (sender, e) => raised = e.Data;

      Assert.Equal("ManufacturerId=0x26;DeviceType=0x4712", node.EndGetIdentificationInformation(node.BeginGetIdentificationInformation("id", "HART", null, null)));
      Assert.Equal("ManufacturerId=0x26;DeviceType=0x4712", raised);
      Assert.Null(node.EndGetIdentificationInformation(node.BeginGetIdentificationInformation("id", "PROFIBUS", null, null)));
      Assert.Null(raised);

      IQuaneVelCatalogueNode failing = Node(0);
      // A throwing subscriber must not hang the call: the wait handle still signals, and End
      // rethrows the subscriber's exception with its message.
      failing.GetIdentificationInformationEvent += (sender, e) => { throw new InvalidOperationException("subscriber failed"); };
      IAsyncResult identification = failing.BeginGetIdentificationInformation("id", "HART", null, null);
      Assert.True(identification.AsyncWaitHandle.WaitOne(5000));
      Assert.Equal("subscriber failed", Assert.Throws<InvalidOperationException>(() => failing.EndGetIdentificationInformation(identification)).Message);
    }

    [Fact]
    public void AboutScreenIsTheControlThatShowsTheNode()
    {
      IQuaneVelControlInformation node = (IQuaneVelControlInformation)Node(0);
      // The about-screen info names a control type, which is resolved from the update manager's
      // assembly and built with the node as its only constructor argument.
      QuaneVelUserInterfaceInformation info = node.EndGetUserInterfaceInfo(node.BeginGetUserInterfaceInfo(QuaneVelEnumUserinterfaceType.AboutScreenCatalogueNode, "", null, null));

      Control control = (Control)Activator.CreateInstance(typeof(clsPWUpdateManager).Assembly.GetType(info.TypeName, true), Node(0));
      // In order, the labels of the control's first child are empty, then the node name, the
      // vendor, the version line, and the name with its protocols.
      string[] texts = control.Controls[0].Controls.Cast<Control>().Select(child => child.Text).ToArray();
      Assert.Equal(new[] { "", "Pressure transmitter PT-100", "Example Devices Ltd", "DTM version 1.2.0 of 2026-10-01", "Pressure transmitter PT-100, HART and PROFIBUS" }, texts);
      // Another interface type, such as the update manager window, yields null info from a
      // catalogue node.
      Assert.Null(node.EndGetUserInterfaceInfo(node.BeginGetUserInterfaceInfo(QuaneVelEnumUserinterfaceType.UpdateManager, "", null, null)));
    }

    [Fact]
    public void CreateNodeShowsTheUpdateManagerWindowAndEndsCancelled()
    {
      // The manager also implements the device interface, and its create-node call shows the
      // update manager window modally. The kernel records that window request in Output, and the
      // call ends in a user-cancel exception.
      IQuaneVelDeviceInt device = (IQuaneVelDeviceInt)m_Manager;

      Assert.Throws<QuaneVelExceptionUserCancel>(() => device.EndCreateNode(device.BeginCreateNode(null, Node(0), false, null, null)));
      Assert.Contains("Modal window UpdateManager for <Pressure transmitter PT-100>", m_Env.Output.ToString());
    }
  }
}
