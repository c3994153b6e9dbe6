/*
 * Lets an object produce an instance of a VersionedJsonSerializable-derived target type.
 */
namespace ProFit.Framework.Components.Json
{
    public interface IConvertibleJsonSerializable<TTargetType>
        where TTargetType : VersionedJsonSerializable<TTargetType>, new()
    {
        TTargetType Convert();
    }
}
