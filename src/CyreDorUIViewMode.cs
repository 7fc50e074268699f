using System;

/// <summary>
/// The views that are showing, as flags: a view sets its bit while it is open.
/// </summary>
[Flags]
public enum CyreDorUIViewMode {
    ParentalGateView = 1,
    FadingView = 2,
    DummyView = 4,
    InfoView = 8,
    Rate = 16,
    RollingAcorns = 32
}
