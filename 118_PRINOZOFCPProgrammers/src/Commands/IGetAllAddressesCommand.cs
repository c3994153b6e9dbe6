/*
 * Contract that returns device addresses as a list of strings.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.Commands
{
    public interface IGetAllAddressesCommand
    {
        List<string> GetAllAddresses();
    }
}
