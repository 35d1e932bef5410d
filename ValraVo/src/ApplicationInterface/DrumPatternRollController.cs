/*
 * Stores which drum pattern room is selected and mirrors it into the application core. Setting
 * Room to DrumPad or Piano points the core's DrumPatternRoll page at the matching panel roll.
 */
namespace ValraVo.ApplicationInterface
{
    using System;
    using RaltaTo.Core.Utils;

    public class DrumPatternRollController : Controller<IDrumPatternRollInterface>
    {
        private IValraVoApplication mApplication;

        public DrumPatternRollController(IDrumPatternRollInterface viewer, IValraVoApplication application) : base(viewer)
        {
            mApplication = application;
        }

        private DrumPatternRoom mRoom;
        public DrumPatternRoom Room
        {
            get { return mRoom; }
            set
            {
                // Assigning the room that is already current does nothing, so the page's panel is
                // not reassigned.
                if (mRoom != value)
                {
                    mRoom = value;

                    var page = mApplication.Core.DrumPatternRoll;
                    switch (value)
                    {
                        case DrumPatternRoom.DrumPad:
                            page.CurrentPanelRoll = page.DrumPad;
                            break;
                        case DrumPatternRoom.Piano:
                            page.CurrentPanelRoll = page.Piano;
                            break;
                        default:
                            // Any other enum value throws NotImplementedException, but mRoom is
                            // assigned before the switch, so it already holds the new value when
                            // this throws.
                            throw new NotImplementedException();
                    }
                }
            }
        }
    }
}
