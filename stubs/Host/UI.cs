// Stand-in for the game's script host: GTA.UI. Tickers and subtitles are printed; screen effects are
// switched on and off in Sim; texts and sprites are added to this frame's drawing, which the host's
// `screen` command prints.
using System.Drawing;

namespace GTA.UI
{
    public static class Notification
    {
        public static void PostTicker(string message, bool isImportant, bool cacheMessage = false)
        {
            Sim.Print("ticker: " + message);
        }
    }

    public static class Screen
    {
        private static string subtitle;
        private static int subtitleEnd;

        /// <summary>
        /// Printed when the subtitle starts showing; a repeat while it is still up only keeps it up.
        /// </summary>
        public static void ShowSubtitle(string message, int duration = 2500)
        {
            if (message != subtitle || Sim.GameTime >= subtitleEnd)
                Sim.Print("subtitle: " + message);
            subtitle = message;
            subtitleEnd = Sim.GameTime + duration;
        }

        public static void StartEffect(ScreenEffect effect, int duration = 0, bool looped = false) => Sim.Effects.Add(effect);

        public static void StopEffect(ScreenEffect effect) => Sim.Effects.Remove(effect);
    }

    public enum ScreenEffect
    {
        FocusIn = 2,
        FocusOut = 3,
        SwitchOpenMichaelIn = 14,
        SwitchOpenFranklinIn = 15,
        SwitchOpenTrevorIn = 16,
        MpCelebWin = 32,
        MpCelebLose = 34,
        DeathFailMpDark = 37,
        DrugsMichaelAliensFightIn = 48,
        DrugsTrevorClownsFight = 52,
        HeistCelebPassBw = 55,
        ChopVision = 61,
        DmtFlightIntro = 62,
        DmtFlight = 63,
        DrugsDrivingIn = 64,
        SwitchOpenNeutralFib5 = 66,
        Rampage = 79,
        DontTazemeBro = 80,
        AmOrbitalCannon = 100,
        AmmuArmraid,
        BeastLaunch,
        CamPushInNeutral,
        DeathFailMpin,
        DrugsDrivingOut,
        DrugsTrevor,
        DrugsTrevorClownsFightIn,
        Halloween,
        HeistCelebPass,
        HeistCelebToast,
        LostDeattention,
        MpAgencyArrest,
        MpHeistIn,
        MpSkycamFinaleTint,
        PauseToDrugs,
        SwitchSceneMichael,
        ZoomOut
    }

    public class TextElement
    {
        public TextElement(string caption, PointF position, float scale, Color color)
        {
            Caption = caption;
            Position = position;
        }

        public string Caption { get; set; }
        public PointF Position { get; set; }

        public void Draw() => Sim.Drawing.Add(Caption.Replace("\n", "\\n"));
    }

    public class Sprite
    {
        private readonly string dictionary, texture;

        public Sprite(string dictionary, string texture, SizeF size, PointF position, Color color, float rotation)
        {
            this.dictionary = dictionary;
            this.texture = texture;
        }

        public void Draw() => Sim.Drawing.Add("sprite " + dictionary + "/" + texture);
    }
}
