namespace CALDAVIOCommon
{
	/// <summary>
	/// The CALDAVIO name of SSMCommon's MatrixColors: callers that import CALDAVIOCommon use its colors
	/// </summary>
	public class MatrixColors : SSMCommon.MatrixColors { }
}
