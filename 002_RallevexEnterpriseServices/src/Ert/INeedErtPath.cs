/*
 * Marks a type that receives its ErtPath through a settable property.
 */
using System;

namespace Rallevex.EnterpriseServices.Ert {
    public interface INeedErtPath {
        String ErtPath { get; set; }
    }
}
