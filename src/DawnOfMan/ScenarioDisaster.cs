/*
 * Disaster entry matched by DisasterType; period defaults to three game years, variance one.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ScenarioDisaster
    {
        public string DisasterType;
        public TimeValue Period = new TimeValue(3, TimeUnit.GameYear);
        public TimeValue Variance = new TimeValue(1, TimeUnit.GameYear);

    }
}
