/*
 * Offers a new undo serializer service for every context, since no feature is needed.
 */
using System;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.UndoSerializer;
using PRINOZO.VirtualFitting.Services.UndoSerializer.Implementation;

namespace PRINOZO.VirtualFitting.Services.PresetMovement.Factory
{
    public class UndoSerializerServiceFactory : VirtualFittingServiceFactory
    {
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // Unconditional, so the context is never inspected or checked for null.
            return true;
        }

        public override Type ComponentType => typeof(IUndoSerializerService);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context) 
        {
            return new UndoSerializerService();
        }
    }
}
