/*
 * Creates one `REXParameters` instance on first access and returns that same instance afterwards.
 */
namespace REX.Common.Robot.Parameters
{
    public class REXParametersProxy
    {
        REXParameters parameters = null;
        public REXParameters Parameters
        {
            get
            {
                if (parameters == null)
                {
                    parameters = new REXParameters();
                }
                return parameters;
            }

        }
    }
}
