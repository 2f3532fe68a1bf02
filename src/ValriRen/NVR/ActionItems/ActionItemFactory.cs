/*
 * Keeps one prototype of each registered item type and builds fresh instances by name. The
 * constructor fills the prototype list through the virtual _MasterList, so a subclass override
 * replaces the whole registration set. Create takes only the prototype's type, not its state.
 */
using System.Collections.Generic;
using System.Linq;
using ValriRen.NVR.ActionItems.Implementations;

namespace ValriRen.NVR.ActionItems
{
    public class ActionItemFactory
    {
        protected List<ActionItem> items = new List<ActionItem>();

        public ActionItemFactory()
        {
            _MasterList();
        }

        /// <summary>
        /// Matches on the prototype Name, creates a new instance through the type's parameterless
        /// constructor, then sets the accessor and a new ID. Returns null when no name matches.
        /// With duplicate names the last match wins, because the loop does not stop at the first.
        /// </summary>
        public ActionItem Create(string name, IActionItemServerSettingsAccessor settings_accessor)
        {
            ActionItem result = null;

            foreach (ActionItem item in items)
            {
                if (item.Name == name)
                {
                    result = (ActionItem)System.Activator.CreateInstance(item.GetType());
                    result.ServerSettingAccessor = settings_accessor;
                    result.ID = System.Guid.NewGuid().ToString();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns one name per prototype, in registration order.
        /// </summary>
        public List<string> GetNames()
        {
            var tlist = items.Select(a => a.Name).ToList();
            return tlist;
        }

        /// <summary>
        /// Called from the base constructor, so an override runs before the derived constructor
        /// body.
        /// </summary>
        protected virtual void _MasterList()
        {
            items.Add(new RestartCaptureActionItem());
            items.Add(new EventSignalActionItem());
            items.Add(new ChangeScreenSplitActionItem());
            items.Add(new CameraFullScreenActionItem());
            items.Add(new CameraConfigurationActionItem());
            items.Add(new RestartSystemServiceActionItem());
            items.Add(new SendEmailActionItem());
        }
    }
}
