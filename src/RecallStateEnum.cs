namespace IXVEVO.BRCU
{
    /// <summary>
    /// Recall state of a battery. Unknown comes first, so it is the state of a battery that has
    /// not been validated yet.
    /// </summary>
    public enum RecallStateEnum
    {
        Unknown,
        NoRecall,
        Recall,
        Recalled
    }
}
