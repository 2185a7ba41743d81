/*
 * Checks the reference counting of HadSdpSupport's protocol handlers and the SPI master's
 * peripheral table, on the attached controller boards. A handler's opens and closes are counted,
 * also when they come from two threads at once. Only the first open on the manager connects the
 * board. Peripheral indices are unique and run from 0 to 15.
 */
using System;
using System.Linq;
using System.Threading;
using HadSdpSupport;
using HadSdpSupport.Boards;
using HadSdpSupport.ProtocolHandlers;
using HadSdpSupport.ProtocolHandlers.Fpga;
using HadSdpSupport.ProtocolHandlers.Spi;
using sdpApi1;
using Xunit;

namespace HadBoardApi.Tests
{
    /// <summary>
    /// The rules of HadSdpSupport's protocol handlers that HadBoardApi rests on.
    /// </summary>
    public class SdpSupportTests
    {
        private static IControllerBoard Board(string name)
        {
            // Single throws unless exactly one attached board has this name.
            return Hardware.ControllerBoardManager.AttachedBoards.Single(b => b.Name == name);
        }

        [Fact]
        public void HandlersCountOpensAndTheFirstConnects()
        {
            ProtocolHandlerManager manager = Board("ADS7V1").HandlerManager;
            var control = (FpgaControlHandler)manager.LoadHandler(typeof(FpgaControlHandler));
            ProtocolHandler dataRead = manager.LoadHandler(typeof(FpgaDataReadHandler));
            SdpBase sdp;
            SdpManager.connect(SdpManager.findAllSDPs(SdpControllerType.ADS7V1).Single(), out sdp, 0);
            sdp.disconnect();

            control.Open();
            Assert.True(sdp.connected);
            sdp.disconnect();
            // Neither a second open of control nor the first open of dataRead reconnects the
            // board.
            control.Open();
            dataRead.Open();
            Assert.False(sdp.connected);
            dataRead.Close();
            control.Close();
            // Control was opened twice, so one Close leaves it open.
            Assert.True(control.IsOpen);
            control.Close();
            Assert.False(control.IsOpen);

            // A negative read length is rejected.
            Assert.Throws<ArgumentException>(() => control.Control(new uint[0], -1));

            // Opens and closes from two threads at once are all counted.
            const int opens = 100000;
            var other = new Thread(() => { for (int i = 0; i < opens; i++) control.Open(); });
            other.Start();
            for (int i = 0; i < opens; i++) control.Open();
            other.Join();
            // 100000 opens from each of two threads must leave a count of 200000, with none lost.
            Assert.Equal(2 * opens, manager.GetReferenceCount(control));
            other = new Thread(() => { for (int i = 0; i < opens; i++) control.Close(); });
            other.Start();
            for (int i = 0; i < opens; i++) control.Close();
            other.Join();
            Assert.False(control.IsOpen);
        }

        [Fact]
        public void SpiMasterRegistersOnePeripheralPerIndex()
        {
            var spi = (SpiMaster)Board("ADS7V1").HandlerManager.LoadHandler(typeof(SpiMaster));
            spi.RegisterPeripheral(15, new SpiPeripheralSettings());
            // An index can be registered again only after DeregisterPeripheral frees it; 16 is
            // past the last index, 15.
            Assert.Throws<InvalidOperationException>(() => spi.RegisterPeripheral(15, new SpiPeripheralSettings()));
            spi.DeregisterPeripheral(15);
            spi.RegisterPeripheral(15, new SpiPeripheralSettings());
            Assert.Throws<ArgumentOutOfRangeException>(() => spi.RegisterPeripheral(16, new SpiPeripheralSettings()));
        }
    }
}
