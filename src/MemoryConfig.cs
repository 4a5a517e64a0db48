using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace XMC
{
    /// <summary>
    /// Memory meter group: the share of committed memory in use.
    /// </summary>
    public class MemoryConfig : MeterGroup
    {
        public MemoryConfig()
        {
            _enabled = true;
            _name = "memory";
        }

        protected override void OnPropertyChanged([CallerMemberName] string caller = null)
        {
            Meters = new List<MeterConfig> { CreateCounterMeter("(\\Memory\\% committed bytes in use)", 100) };

            base.OnPropertyChanged(caller);
        }
    }
}
