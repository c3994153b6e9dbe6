using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.UserControls
{
    /// <summary>
    /// A string enumeration of the functions that can follow the user control of the other side; the name is the
    /// key of the function's position map.
    /// </summary>
    public class UserControlOtherSideE2EFunction : StringEnumerationBase<UserControlOtherSideE2EFunction>
    {
        public UserControlOtherSideE2EFunction(string function) : base(function)
        {
        }

        public UserControlOtherSideE2EFunction() { }

        public static UserControlOtherSideE2EFunction AccessoryStreamStartStop { get; } = new UserControlOtherSideE2EFunction("AccessoryStreamStartStop");

        public static UserControlOtherSideE2EFunction Memory { get; } = new UserControlOtherSideE2EFunction("Memory");

        public static UserControlOtherSideE2EFunction Mute { get; } = new UserControlOtherSideE2EFunction("Mute");

        public static UserControlOtherSideE2EFunction TinnitusLevel { get; } = new UserControlOtherSideE2EFunction("TinnitusLevel");

        public static UserControlOtherSideE2EFunction Volume { get; } = new UserControlOtherSideE2EFunction("Volume");

        public static UserControlOtherSideE2EFunction PowerOff { get; } = new UserControlOtherSideE2EFunction("PowerOff");

        /// <summary>
        /// The kind of the gesture functions this function follows on the other side, as
        /// <see cref="UserControlFunctionTypeExtensions.ToUserControlFunctionType"/> names them.
        /// </summary>
        public UserControlFunctionType FunctionType =>
            this == AccessoryStreamStartStop ? UserControlFunctionType.AccessoryStream
            : this == TinnitusLevel ? UserControlFunctionType.Tinnitus
            : this == Memory ? UserControlFunctionType.Memory
            : this == Mute ? UserControlFunctionType.Mute
            : this == Volume ? UserControlFunctionType.Volume
            : this == PowerOff ? UserControlFunctionType.PowerOff
            : UserControlFunctionType.None;
    }
}
