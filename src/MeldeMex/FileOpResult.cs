/*
 * File operation outcome: success, error or cancelled, with Success as zero.
 */
namespace MeldeMex
{
public enum	FileOpResult
	{
	Success,
	Error,
	Cancelled
	};
}
