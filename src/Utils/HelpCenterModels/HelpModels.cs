/*
 * Plain data holders for the help center: an error code with its message, and a detail form that
 * adds solution text and an optional command.
 */
namespace AlvoTia.Utils.HelpCenterModels
{
	public class HelpModel
	{
		public string ErrorCode { get; set; }
		public string ErrorMessage { get; set; }
	}

	public class HelpSolutionDetailModel
	{
		public string ErrorCode { get; set; }
		public string ErrorMessage { get; set; }
		public string SolutionDetail { get; set; }

		public string SolutionCommandMessage { get; set; }
		public string SolutionCommandResult { get; set; }
		public bool WithSolutionCommand { get; set; }
	}
}
