/*
 * Type visitor that registers type IDs. Public business-object classes are registered directly.
 * Any other type marked with BOClassProviderAttribute is instantiated and each class it returns is
 * registered.
 */
using Rallevex.Utils.Reflection;
using FendaVan.WebPluginFramework;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    public sealed class DmoTypeIdScanner: TypeVisitor {
        public override bool StartVisitType(System.Type type, TypeType typeType) {
            if (typeType == TypeType.Class && type.IsPublic && BOClassAttribute.IsBo(type))
                DmoTypeIDAttribute.Register(type);
            else
                if (BOClassProviderAttribute.IsDefined(type)) {
                    // The provider type needs a public parameterless constructor and must
                    // implement IBOClassProvider.
                    var provider = (IBOClassProvider)System.Activator.CreateInstance(type);
                    foreach (var boClass in provider.GetBOClasses())
                        DmoTypeIDAttribute.Register(boClass);
                }
            return false;
        }
    }
}
