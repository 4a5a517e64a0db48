using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace XMC
{
    /// <summary>
    /// Storage meter group: the time all physical disks are busy.
    /// </summary>
    public class StorageConfig : MeterGroup
    {
        public StorageConfig()
        {
            _enabled = true;
            _name = "storage";
        }

        protected override void OnPropertyChanged([CallerMemberName] string caller = null)
        {
            Meters = new List<MeterConfig> { CreateCounterMeter("(\\PhysicalDisk(_Total)\\% disk time)", 100) };

            base.OnPropertyChanged(caller);
        }
    }
}
