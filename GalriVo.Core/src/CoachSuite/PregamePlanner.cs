/*
 * Assembles a static pre-game plan for one champion and role from names alone: lane steps,
 * warnings, combos, power spikes, a recall plan, build branches and win conditions. Build
 * normalizes its inputs once and passes the normalized role to every helper, so helpers compare
 * against upper-case names such as SUPPORT, ADC or JUNGLE. The static champion sets drive the pick
 * warning and the win-condition choice through exact, case-sensitive name overlap. Recall timing
 * and build branches come from a fresh RecallPlanner and BuildBranchPlanner on each call.
 */
using GalriVo.Core.ItemEngine;

namespace GalriVo.Core.CoachSuite;

/// <summary>Planificare pre-game statică: lane, avertismente, combo-uri, power spike-uri, build și condiții de victorie.</summary>
public sealed class PregamePlanner
{
    /// <summary>
    /// Names are matched exactly as written. Several names, such as Blitzcrank, Thresh and Vi, also
    /// appear in Pick, so one ally or enemy can satisfy both checks.
    /// </summary>
    internal static readonly HashSet<string> Engage = new()
    {
        "Alistar", "Amumu", "Blitzcrank", "Leona", "Malphite", "Nautilus", "Ornn", "Rakan", "Rell", "Sejuani", "Thresh", "Vi", "Wukong"
    };
    internal static readonly HashSet<string> Poke = new()
    {
        "Caitlyn", "Jayce", "Karma", "Lux", "Varus", "Vel'Koz", "Xerath", "Ziggs", "Zoe"
    };
    internal static readonly HashSet<string> Scaling = new()
    {
        "Aurelion Sol", "Jax", "Jinx", "Kassadin", "Kayle", "Kog'Maw", "Nasus", "Senna", "Smolder", "Vayne", "Veigar"
    };
    internal static readonly HashSet<string> Pick = new()
    {
        "Ahri", "Ashe", "Blitzcrank", "Elise", "Lux", "Morgana", "Nautilus", "Thresh", "Vi"
    };

    public PregamePlan Build(
        string championName,
        string role,
        string? opponentName = null,
        IEnumerable<string>? allyNames = null,
        IEnumerable<string>? enemyNames = null,
        double roleConfidence = 1,
        string? firstItem = null,
        IEnumerable<string>? recommendations = null,
        ThreatAnalysis? threats = null)
    {
        // Upper-casing lets callers pass any casing. A blank role becomes UNKNOWN, which falls to
        // the default branch of every role switch.
        var normalizedRole = string.IsNullOrWhiteSpace(role) ? "UNKNOWN" : role.ToUpperInvariant();
        var champion = string.IsNullOrWhiteSpace(championName) ? "Campion" : championName.Trim();
        // Names are filtered but not trimmed, so " Leona" would not match the Engage set;
        // duplicates collapse in the set.
        var allies = (allyNames ?? []).Where(value => !string.IsNullOrWhiteSpace(value)).ToHashSet();
        var enemies = (enemyNames ?? []).Where(value => !string.IsNullOrWhiteSpace(value)).ToHashSet();

        return new PregamePlan(
            champion,
            normalizedRole,
            opponentName,
            Math.Clamp(roleConfidence, 0, 1),
            LanePlan(normalizedRole, opponentName),
            Warnings(normalizedRole, opponentName, enemies),
            Combos(champion, normalizedRole),
            PowerSpikes(normalizedRole),
            new RecallPlanner().Plan(normalizedRole, firstItem),
            new BuildBranchPlanner().Plan(recommendations, threats, normalizedRole),
            WinConditions(allies, enemies, normalizedRole),
            "pregame-static");
    }

    /// <summary>
    /// Only SUPPORT and JUNGLE get dedicated steps. Every other role, including UNKNOWN, gets the
    /// generic laner steps, with "adversar" substituted when the opponent is null.
    /// </summary>
    private static IReadOnlyList<string> LanePlan(string role, string? opponent) => role switch
    {
        "SUPPORT" => new[]
        {
            "nivel 1: protejează HP-ul și observă abilitatea de start a lui " + (opponent ?? "adversar"),
            "nivel 2: contestă doar cu avantaj de minioni și follow-up",
            "după lane: pune vision împreună cu junglerul, nu singur"
        },
        "JUNGLE" => new[]
        {
            "pornește cu o rută care păstrează două opțiuni de gank",
            "prioritizează lane-urile cu control și wave favorabil",
            "intră în obiectiv numai cu prioritate sau plan de ieșire"
        },
        _ => new[]
        {
            "nivel 1: testează raza și cooldown-ul principal al lui " + (opponent ?? "adversar"),
            "nivel 2–3: fă trade după abilitatea adversă ratată, nu în wave mare",
            "recall: împinge sau acceptă pierderea minimă; nu rămâne cu gold mare"
        }
    };

    /// <summary>
    /// The two generic warnings are always present. The opponent line comes first only for a
    /// non-blank opponent, and the ADC and pick-threat lines are appended, giving two to five
    /// entries.
    /// </summary>
    private static IReadOnlyList<string> Warnings(string role, string? opponent, HashSet<string> enemies)
    {
        var values = new List<string>();
        if (!string.IsNullOrWhiteSpace(opponent)) values.Add($"Contra {opponent}, pedepsește abilitatea principală ratată; nu forța orb.");
        values.AddRange(new[]
        {
            "Nu consuma mobilitatea înaintea cooldown-ului principal advers.",
            "Nu intra în fog fără informație sau coechipier apropiat."
        });
        if (role == "ADC") values.Add("Păstrează poziția față de engage, nu doar față de carry-ul advers.");
        if (enemies.Overlaps(Pick)) values.Add("Compoziția adversă are pick: intră în zone întunecate numai grupat.");
        return values;
    }

    private static IReadOnlyList<ComboPlan> Combos(string champion, string role)
    {
        // Only Alistar and Pantheon have dedicated combos, matched case-insensitively. Any other
        // champion gets three generic entries whose all-in goal depends on whether the role is
        // ADC.
        if (champion.Equals("Alistar", StringComparison.OrdinalIgnoreCase))
            return new[]
            {
                new ComboPlan("Engage", "W → Q → E → atac", "blochează ținta pentru echipă"),
                new ComboPlan("Flash engage", "Q + Flash → W spre echipă", "surpriză și izolare", "verifică poziția carry-ului"),
                new ComboPlan("Peel", "W adversul de pe carry → Q", "disengage")
            };
        if (champion.Equals("Pantheon", StringComparison.OrdinalIgnoreCase))
            return new[]
            {
                new ComboPlan("Trade scurt", "W → atac → Q", "proc rapid și retragere"),
                new ComboPlan("All-in", "W → atacuri → Q executare → E retragere", "burst controlat"),
                new ComboPlan("Defensiv", "E spre sursa de damage", "absoarbe burst-ul")
            };

        var aim = role == "ADC" ? "maximizează DPS" : "creează o fereastră sigură";
        return new[]
        {
            new ComboPlan("Trade", "abilitate principală → atac → retragere", "schimb scurt"),
            new ComboPlan("All-in", "control → rotație completă → executare", aim),
            new ComboPlan("Defensiv", "păstrează mobilitatea/controlul pentru retragere", "supraviețuire")
        };
    }

    /// <summary>
    /// Four fixed spikes; only the level 2 text varies, suggesting a short all-in for SUPPORT and
    /// MID.
    /// </summary>
    private static IReadOnlyList<PowerSpike> PowerSpikes(string role) => new[]
    {
        new PowerSpike("Nivel 2", role is "SUPPORT" or "MID" ? "all-in scurt cu două abilități" : "control mai bun al trade-ului"),
        new PowerSpike("Nivel 6", "ultimata deschide o nouă fereastră; verifică și nivelul advers"),
        new PowerSpike("Primul obiect", "prima fereastră stabilă pentru luptă sau presiune"),
        new PowerSpike("Două obiecte", "joacă în jurul rolului principal din teamfight")
    };

    /// <summary>
    /// Returns three options: a team-composition condition, a fixed fallback for being behind, and
    /// a role duty line.
    /// </summary>
    private static IReadOnlyList<ConditionalOption> WinConditions(HashSet<string> allies, HashSet<string> enemies, string role)
    {
        string condition;
        IReadOnlyList<string> primary;
        // Checks run in priority order and the first overlap wins. With allies {Lux, Jinx}, Lux
        // matches Poke, so the Scaling branch for Jinx is never reached.
        if (allies.Overlaps(Engage))
        {
            condition = "dacă engage-ul vostru găsește o țintă izolată";
            primary = new[] { "urmați aceeași țintă", "luați obiectiv/structură după pick" };
        }
        else if (allies.Overlaps(Poke))
        {
            condition = "dacă aveți spațiu înainte de obiectiv";
            primary = new[] { "scădeți HP-ul înainte de engage", "forțați adversarul să intre prin culoare" };
        }
        else if (allies.Overlaps(Scaling))
        {
            condition = "dacă jocul rămâne stabil până la două obiecte";
            primary = new[] { "protejați carry-ul care scalează", "evitați luptele fără resurse egale" };
        }
        else
        {
            condition = "dacă aveți prioritate și numere egale";
            primary = new[] { "alegeți obiectivul sau structura", "păstrați o rută sigură de retragere" };
        }

        // The caution text depends only on enemy pick champions, whatever ally condition was
        // chosen.
        var antiPick = enemies.Overlaps(Pick) ? "nu intrați separat în fog; compoziția adversă caută pick" : "nu urmăriți kill-uri după ce fereastra de obiectiv s-a închis";
        // Unlisted roles, including UNKNOWN, get the generic duty.
        string playerSpecific = role switch
        {
            "SUPPORT" => "creează vision și protejează carry-ul, fără face-check singur",
            "ADC" => "lovește cea mai sigură țintă și păstrează distanța",
            "JUNGLE" => "păstrează smite-ul și sincronizează intrarea",
            "MID" => "ține wave-ul central și mișcă-te după push",
            "TOP" => "creează presiune laterală când echipa poate folosi spațiul",
            _ => "joacă în jurul resursei sigure"
        };
        return new[]
        {
            new ConditionalOption(condition, primary, antiPick),
            new ConditionalOption("dacă sunteți în urmă", new[] { "luați resursele sigure", "căutați pick cu avantaj local, nu 5v5 frontal" }, "nu contestați fiecare obiectiv fără condiții"),
            new ConditionalOption("responsabilitatea rolului", new[] { playerSpecific, "alegeți între apărare și schimb de obiective după informația vizibilă" }, "nu transformați o recomandare într-o comandă automată")
        };
    }
}
