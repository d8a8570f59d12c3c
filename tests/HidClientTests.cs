/*
 * Sends a connect command for a six-byte address through HidClient and checks that the
 * notifications come back as connecting and then connected, each naming that same address. The
 * events arrive on the profile's thread, so they pass to the test through a blocking queue.
 */
using System.Collections.Concurrent;
using CommApiInterop;
using Xunit;

namespace Prism.Modules.Hid.Tests
{
    public class HidClientTests
    {
        [Fact]
        public void ConnectComesBackAsConnectingThenConnectedForTheSameAddress()
        {
            byte[] device = { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 };
            BlockingCollection<HidEvt> events = new BlockingCollection<HidEvt>();
            HidClient client = new HidClient();
            client.OnHidEvent += (eventType, param, paramSize) => events.Add(CommApi.ToStructure<HidEvt>(param, paramSize));
            Win32.BLUETOOTH_ADDRESS addr = new Win32.BLUETOOTH_ADDRESS();
            addr.rgBytes = CommApi.ToRaw8BloothAddress(device);

            client.SendHidCommand(HidEvent.HID_CONNECT, addr);

            foreach (int expected in new[] { HidEvent.HID_CONNECTING, HidEvent.HID_CONNECTED })
            {
                HidEvt ev;
                // Waits up to 5000 ms for each event, so a missing notification fails the test
                // instead of hanging it.
                Assert.True(events.TryTake(out ev, 5000));
                Assert.Equal(expected, (int)ev.Event.btEvent);
                Assert.Equal(device, ev.Event.btAddr.addr);
            }
        }
    }
}
