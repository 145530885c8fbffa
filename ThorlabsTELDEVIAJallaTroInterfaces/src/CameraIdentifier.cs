/*
 * Holds one camera's type, IDSIndexOrNegativeOne index, serial number and name, all fixed at
 * construction. Copy builds a new identifier from the same four values, and ToString returns only
 * the name, so formatting an identifier as text shows just that name.
 */
namespace Thorlabs.TELDEVIA.JallaTroInterfaces
{
    public enum CameraType { IDS, TELDEVIA }

    public class CameraIdentifier
    {
        public CameraIdentifier(int idsIndexOrNegativeOne, CameraType cameraType, string serialNumber, string name)
        {
            this.IDSIndexOrNegativeOne = idsIndexOrNegativeOne;
            this.SerialNumber = serialNumber;
            this.CameraType = cameraType;
            this.Name = name;
        }

        public CameraType CameraType { get; }
        public int IDSIndexOrNegativeOne { get; }
        public string Name { get; }
        public string SerialNumber { get; }

        public CameraIdentifier Copy()
        {
            return new CameraIdentifier(IDSIndexOrNegativeOne, CameraType, SerialNumber, Name);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
