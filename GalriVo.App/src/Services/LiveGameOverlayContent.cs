/*
 * An immutable record grouping seven display strings, including a primary icon URL.
 */
namespace GalriVo.App.Services;

public sealed record LiveGameOverlayContent(
    string PrimaryHeading,
    string Primary,
    string PrimaryBody,
    string PrimaryBadge,
    string PrimaryIconUrl,
    string CoachBody,
    string AlternativesBody);
