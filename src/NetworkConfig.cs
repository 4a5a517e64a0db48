using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace XMC
{
    /// <summary>
    /// Network meter group: the bytes per second through the network interfaces; the band scales it.
    /// </summary>
    public class NetworkConfig : MeterGroup
    {
        public NetworkConfig()
        {
            _enabled = true;
            _name = "network";
        }

        protected override void OnPropertyChanged([CallerMemberName] string caller = null)
        {
            Meters = new List<MeterConfig> { CreateCounterMeter("(\\Network Interface(*)\\bytes total/sec)", null) };

            base.OnPropertyChanged(caller);
        }
    }
}
