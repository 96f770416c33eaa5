namespace VersionConverter.Common.Logger
{
    /// <summary>
    /// How the progress of a logged operation is shown.
    /// </summary>
    public enum OperationProgressType
    {
        Percentage,
        Determined,
        Linear,
        Indeterminate,
        SimpleOperation
    }
}
