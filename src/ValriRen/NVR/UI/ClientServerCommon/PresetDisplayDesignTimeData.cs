/*
 * A collection of PresetsDisplay entries filled in its constructor with three presets, numbered 1
 * to 3 with fixed names, so it can be bound anywhere a preset list is expected.
 */
using System.Collections.ObjectModel;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public class PresetDisplayDesignTimeData : ObservableCollection<PresetsDisplay>
    {
        public PresetDisplayDesignTimeData()
        {
            // One variable is reused: each Add stores the current object before pd points to a new
            // one.
            PresetsDisplay pd = new PresetsDisplay();
            pd.PresetNumber = 1;
            pd.PresetName = "Front Door";
            this.Add(pd);

            pd = new PresetsDisplay();
            pd.PresetNumber = 2;
            pd.PresetName = "Shipping";
            this.Add(pd);

            pd = new PresetsDisplay();
            pd.PresetNumber = 3;
            pd.PresetName = "Receiving";
            this.Add(pd);
        }
    }
}
