/*
 * Web request states: None first, then pending, running and three outcomes.
 */
namespace DRATEREX.Base.WWWSupport.Services
{
	public enum DPBaseWWWRequestState
	{
		None,
		Pending,
		Running,
		Completed,
		Cancelled,
		Timeout
	}
}
