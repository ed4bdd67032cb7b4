/*
 * Declares a single method returning a sequence of types; TypeForwardedFrom maps the named
 * assembly's identity to this interface.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace FendaVan.WebPluginFramework
{
  [TypeForwardedFrom("Wpf, Version=1.3.0.0, Culture=neutral, PublicKeyToken=a04fa581c0f74d43")]
  public interface IBOClassProvider
  {
    IEnumerable<Type> GetBOClasses();
  }
}
