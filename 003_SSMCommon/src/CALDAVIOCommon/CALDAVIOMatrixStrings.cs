namespace CALDAVIOCommon
{
	/// <summary>
	/// The CALDAVIO name of SSMCommon's SSMMatrixStrings: callers that import CALDAVIOCommon translate through it
	/// </summary>
	public class CALDAVIOMatrixStrings : SSMCommon.SSMMatrixStrings { }
}
