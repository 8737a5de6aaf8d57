namespace GalriVo.Core.Coaching;

/// <summary>Severitatea unui sfat din Coach. Info = observație,
/// Opportunity = unde poți profita, Caution = pericol existent,
/// Danger = risc iminent / nu recomandă.</summary>
public enum AdviceSeverity { Info, Opportunity, Caution, Danger }
