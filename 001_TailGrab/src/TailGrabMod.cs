/*
 * Registers the mod's settings page and keeps the loaded settings object in a static field for
 * other code to read. The window draws sliders for the carried angle and the X and Z offsets, plus
 * a reset button. It saves to disk only when a value differs from its value at the start of that
 * draw.
 */
using UnityEngine;
using Verse;

namespace TailGrab
{
    public class TailGrabMod : Mod
    {
        /// <summary>
        /// Assigned in the constructor, so it stays null until the mod has been constructed.
        /// </summary>
        public static TailGrabSettings? Settings;

        public TailGrabMod(ModContentPack content) : base(content)
        {
            Settings = GetSettings<TailGrabSettings>();
        }

        public override string SettingsCategory()
        {
            return "摸尾巴（Pet Tail）";
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            // These are snapshots taken before this draw's edits and are compared afterward to
            // decide whether to save.
            float oldAngle = Settings!.carriedAngleOffset;
            float oldX = Settings.carriedOffsetX;
            float oldZ = Settings.carriedOffsetZ;

            Listing_Standard listing = new Listing_Standard();
            listing.Begin(inRect);
            listing.Label("被揪住尾巴时的显示调整");
            listing.Label($"朝向角度: {Settings.carriedAngleOffset:F0}");
            Settings.carriedAngleOffset = Widgets.HorizontalSlider(listing.GetRect(22f), Settings.carriedAngleOffset, -180f, 180f);
            listing.Gap(6f);
            listing.Label($"左右偏移 X: {Settings.carriedOffsetX:F2}");
            Settings.carriedOffsetX = Widgets.HorizontalSlider(listing.GetRect(22f), Settings.carriedOffsetX, -0.6f, 0.6f);
            listing.Gap(6f);
            listing.Label($"前后偏移 Z: {Settings.carriedOffsetZ:F2}");
            Settings.carriedOffsetZ = Widgets.HorizontalSlider(listing.GetRect(22f), Settings.carriedOffsetZ, -0.6f, 0.6f);
            listing.Gap();
            if (listing.ButtonText("恢复默认值"))
            {
                Settings.ResetToDefaults();
            }
            listing.End();

            // Approximate comparison skips the write while nothing moved. A reset that changes any
            // value also triggers a save.
            if (!Mathf.Approximately(oldAngle, Settings.carriedAngleOffset) ||
                !Mathf.Approximately(oldX, Settings.carriedOffsetX) ||
                !Mathf.Approximately(oldZ, Settings.carriedOffsetZ))
            {
                Settings.Write();
            }
        }
    }
}
