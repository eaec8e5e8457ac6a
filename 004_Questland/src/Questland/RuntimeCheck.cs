/*
 * Each method returns whether the object matches the expectation and logs an error when it does
 * not; IsNull also logs the object's runtime type.
 */
namespace Questland
{
    public class RuntimeCheck
    {
        public static bool IsNotNull(object obj)
        {
            if (obj == null)
            {
                Log.Message(MessageType.Error, "object is null");
            }
            return obj != null;
        }
    
        public static bool IsNull(object obj)
        {
            if (obj != null)
            {
                Log.Message(MessageType.Error, obj.GetType() + " is not null");
            }
            return obj == null;
        }
    }
}
