/*
 * Carries an outcome code and a payload. A new instance defaults to fail, the object-only
 * constructor marks success, and the string constructor stores an error message.
 */
namespace GalsaVex
{
    public class FQResult
    {
        public RESULT_ENUM Result { get; set; } = RESULT_ENUM.RS_FAIL;

        public object Data { get; set; }

        public FQResult()
        {
        }

        public FQResult(RESULT_ENUM result, object data)
        {
            Result = result;
            Data = data;
        }

        /// <summary>
        /// A string argument binds here rather than to the object overload, so new FQResult("text")
        /// is a failure, not a success.
        /// </summary>
        public FQResult(string errorMsg, RESULT_ENUM result = RESULT_ENUM.RS_FAIL)
        {
            Result = result;
            Data = errorMsg;
        }

        public FQResult(object data)
        {
            Result = RESULT_ENUM.RS_OK;
            Data = data;
        }
    }
}
