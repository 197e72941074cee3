/*
 * Bundles a topology, a coupling type and a termination flag, fixed at construction: the setters
 * are private and only the constructor sets them.
 */
namespace DiffAmpCalc.Models
{
    public class TopologyInfo
    {
        public TopologyInfo(TopologyType topology, CouplingType coupling, bool terminated)
        {
            Topology = topology;
            Coupling = coupling;
            Terminated = terminated;
        }

        public TopologyType Topology { get; private set; }
        public CouplingType Coupling { get; private set; }
        public bool Terminated { get; private set; }
    }
}
