/*
 * Plain enumerations classifying calibration and sample kinds, compound roles, a low or high side
 * and relative or absolute uncertainty.
 */
namespace ReviewSheet.Batch;

public enum CalibrationType
{
    Method,
    Calibration,
    QC,
    CC,
    ZeroStandard,
}

public enum CompoundType
{
    Target,
    ISTD,
    Surrogate,
    MatrixSpike,
}

public enum LowHigh
{
    /// <summary>
    /// Low is 0, so an unset LowHigh defaults to Low, not None.
    /// </summary>
    Low,
    None,
    High,
}

public enum SampleType
{
    Sample,
    Blank,
    Calibration,
    QC,
    CC,
    DoubleBlank,
    Matrix,
    MatrixDup,
    MatrixBlank,
    TuneCheck,
    ResponseCheck,
}

public enum UncertaintyRelativeOrAbsolute
{
    Relative,
    Absolute,
}
