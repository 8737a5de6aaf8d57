/*
 * Returns a fixed four-step recall shopping plan by gold band: 0–499, 500–899, 900–1299, and an
 * open-ended 1300 and up. The item and advice text is in Romanian. SUPPORT, matched ignoring case,
 * gets a ward-focused plan, and every other role gets the laner plan.
 */
namespace GalriVo.Core.CoachSuite;

public sealed class RecallPlanner
{
    public IReadOnlyList<RecallStep> Plan(string role, string? firstItem = null)
    {
        // A missing or blank first item falls back to a generic phrase. Otherwise it is trimmed
        // and inserted into the last two steps.
        var target = string.IsNullOrWhiteSpace(firstItem) ? "obiectul principal" : firstItem.Trim();
        if (!role.Equals("SUPPORT", StringComparison.OrdinalIgnoreCase))
        {
            return
            [
                new RecallStep(0, 499, "Refill / componentă mică", "Recall de avarie; păstrează cât mai mult tempo."),
                new RecallStep(500, 899, "Boots sau componentă eficientă", "Alege statistica necesară matchup-ului."),
                new RecallStep(900, 1299, "Componentă principală pentru " + target, "Pregătește primul spike fără a devia buildul."),
                new RecallStep(1300, null, "Componentă mare / finalizează " + target, "Transformă gold-ul în putere înainte de luptă.")
            ];
        }
        return
        [
            new RecallStep(0, 499, "Control Ward dacă încape", "Nu rupe lane-ul pentru o cumpărătură fără impact."),
            new RecallStep(500, 899, "Boots + Control Ward", "Mișcare și vision înaintea statisticilor scumpe."),
            new RecallStep(900, 1299, "Componentă pentru " + target, "Primul power spike util echipei."),
            new RecallStep(1300, null, "Închide componenta majoră / " + target, "Cheltuie gold-ul înaintea următoarei ferestre.")
        ];
    }
}
