/*
 * Declares shared enums for operation results and for the content type and text encoding that HTTP
 * requests can use.
 */
using GalsaVex.Resources;
using Newtonsoft.Json;

namespace GalsaVex
{
    public enum RESULT_ENUM
    {
        RS_OK,
        RS_FAIL,
        RS_FAILED_NOT_LOGIN,
        RS_EXCEPTION,
        RS_TIMEOUT
    }
    public enum HTTP_CONTENT_TYPE
    {
        JSON,
        FORM_DATA,
        FORM_URLENCODED
    }
    public enum HTTP_CONTENT_ENCODING
    {
        UTF8,
        ASCII,
        SHIFT_JIS
    }
}
