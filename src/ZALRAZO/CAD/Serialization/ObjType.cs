/*
 * Lists the type codes as byte values in declaration order, from nullType as 0 to otherType as 24.
 * Inserting or reordering a member shifts the number of every member after it.
 */
#pragma warning disable 0219

namespace ZALRAZO.CAD.Serialization
{
    internal enum ObjType : byte
    {
        nullType,
        boolType,
        byteType,
        uint16Type,
        uint32Type,
        uint64Type,
        sbyteType,
        int16Type,
        int32Type,
        int64Type,
        charType,
        stringType,
        singleType,
        doubleType,
        decimalType,
        dateTimeType,
        byteArrayType,
        charArrayType,
        colorType,
        quaternionType,
        vector3Type,
        vector3ArrayType,
        vector2Type,
        vector2ArrayType,
        otherType
    };

}
