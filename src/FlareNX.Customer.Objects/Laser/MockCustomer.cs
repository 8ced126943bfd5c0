/*
 * Adds nothing to FlareNXCustomer; both dependencies pass straight through.
 */
using FlareNX.Objects.Base.Contracts;

namespace FlareNX.Customer.Objects.Laser
{
    public class MockCustomer : FlareNXCustomer
    {
        public MockCustomer(ILaserCom com, ILaserUpdateManager manager) : base(com, manager) { }
    }
}
