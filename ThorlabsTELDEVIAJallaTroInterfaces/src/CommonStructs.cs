/*
 * Four holder classes each pair a parameter ID with an array of values, one class each for object,
 * string, int and uint. Their fields are public and writable, and nothing is checked on the way
 * in.
 */
namespace Thorlabs.TELDEVIA.JallaTroInterfaces
{
    public class ObjectParameterData
    {
        public object[] m_parameterData;
        public object m_parameterID;

        /// <summary>
        /// Leaves m_parameterData and m_parameterID null. The other three parameterless
        /// constructors do the same, except that the int and uint IDs stay at zero.
        /// </summary>
        public ObjectParameterData()
        {
        }

        public ObjectParameterData(
            object parameterID,
            object[] parameterData)
        {
            this.m_parameterID = parameterID;
            // The array reference is stored, not copied, so later changes the caller makes to its
            // array show through m_parameterData.
            this.m_parameterData = parameterData;
        }
    }

    public class StringParameterData
    {
        public string[] m_parameterData;
        public string m_parameterID;

        public StringParameterData()
        {
        }

        public StringParameterData(
            string parameterID,
            string[] parameterData)
        {
            this.m_parameterID = parameterID;
            this.m_parameterData = parameterData;
        }
    }

    public class IntParameterData
    {
        public int[] m_parameterData;
        public int m_parameterID;

        public IntParameterData()
        {
        }

        public IntParameterData(
            int parameterID,
            int[] parameterData)
        {
            this.m_parameterID = parameterID;
            this.m_parameterData = parameterData;
        }
    }

    public class UintParameterData
    {
        public uint[] m_parameterData;
        public uint m_parameterID;

        public UintParameterData()
        {
        }

        public UintParameterData(
            uint parameterID,
            uint[] parameterData)
        {
            this.m_parameterID = parameterID;
            this.m_parameterData = parameterData;
        }
    }
}
