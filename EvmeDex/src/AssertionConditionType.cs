namespace EvmeDex
{
    /// <summary>
    /// Conditions that an assertion checks on a parameter.
    /// </summary>
    public enum AssertionConditionType
    {
        IS_TRUE, // assert(<parameter> == true)
        IS_FALSE, // assert(<parameter> == false)
        IS_NULL, // assert(<parameter> == null)
        IS_NOT_NULL // assert(<parameter> != null)
    }
}
