using System;

namespace GTransGUI.ViewModel.Annotations {
  /// <summary>
  /// Indicates that the value of marked element could be <c>null</c> sometimes,
  /// so checking for <c>null</c> is required before its usage.
  /// </summary>
  /// <example><code>
  /// [CanBeNull]
  /// public object Test() {
  ///   return null;
  /// }
  /// 
  /// public void UseTest() {
  ///   var p = Test();
  ///   var s = p.ToString();  // Warning: Possible 'System.NullReferenceException'
  /// }
  /// </code></example>
  [AttributeUsage (
    AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
    AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
  public sealed class CanBeNullAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that the value of marked element could never be <c>null</c>.
  /// </summary>
  /// <example><code>
  /// [NotNull]
  /// public object Foo() {
  ///   return null;  // Warning: Possible 'null' assignment
  /// }
  /// </code></example>
  [AttributeUsage (
    AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
    AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
  public sealed class NotNullAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that the marked method builds string by format pattern and (optional) arguments.
  /// Parameter, which contains format string, should be given in constructor. The format string
  /// should be in <see cref="string.Format(IFormatProvider,string,object[])"/>-like form.
  /// </summary>
  /// <example><code>
  /// [StringFormatMethod("message")]
  /// public void ShowError(string message, params object[] args) { /* do something */ }
  /// 
  /// public void Foo()
  /// {
  ///   ShowError("Failed: {0}"); // Warning: Non-existing argument in format string
  /// }
  /// </code></example>
  [AttributeUsage (
    AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property |
    AttributeTargets.Delegate)]
  public sealed class StringFormatMethodAttribute : Attribute
  {
    /// <summary>
    /// Specifies which parameter of an annotated method should be treated as format-string
    /// </summary>
    public StringFormatMethodAttribute(string formatParameterName)
    {
      // Holds the parameter name as a plain string. Renaming that parameter does not update it.
      FormatParameterName = formatParameterName;
    }

    /// <summary>
    /// Set only through the constructor.
    /// </summary>
    public string FormatParameterName { get; private set; }
  }

  /// <summary>
  /// Like every attribute in this file, this only carries data and has no runtime behaviour of its
  /// own.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
  public sealed class ValueProviderAttribute : Attribute
  {
    /// <summary>
    /// The name is stored as given, with no check.
    /// </summary>
    public ValueProviderAttribute(string name)
    {
      Name = name;
    }

    /// <summary>
    /// The marker is not enforced at runtime. A null passed to the constructor is stored as is.
    /// </summary>
    [NotNull]
    public string Name { get; private set; }
  }

  /// <summary>
  /// A marker with no members. Only its presence matters.
  /// </summary>
  [AttributeUsage (AttributeTargets.Parameter)]
  public sealed class InvokerParameterNameAttribute : Attribute
  {
  }

  /// <summary>
  /// Can be placed on any target.
  /// </summary>
  [AttributeUsage(AttributeTargets.All)]
  public sealed class LocalizationRequiredAttribute : Attribute
  {
    /// <summary>
    /// The parameterless form means Required is true.
    /// </summary>
    public LocalizationRequiredAttribute()
      : this(true)
    {
    }

    /// <summary>
    /// Passing false records that localization is not required.
    /// </summary>
    public LocalizationRequiredAttribute(bool required)
    {
      Required = required;
    }

    /// <summary>
    /// Set only through one of the constructors.
    /// </summary>
    public bool Required { get; private set; }
  }

  /// <summary>
  /// Indicates that type cannot has applied ==, !=, Equals and GetHashCode operators.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
  public sealed class CannotApplyEqualityOperatorAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that type parameter of attribute should have constraint with given types.
  /// </summary>
  /// <example><code>
  /// [BaseTypeRequired(typeof(IComponent))] public class ComponentAttribute : Attribute
  /// </code></example>
  [AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
  [BaseTypeRequired (typeof(Attribute))]
  public sealed class BaseTypeRequiredAttribute : Attribute
  {
    /// <summary>
    /// The constructor stores the type without checking it.
    /// </summary>
    public BaseTypeRequiredAttribute([NotNull] Type baseType)
    {
      BaseType = baseType;
    }

    /// <summary>
    /// Like every attribute here, the marker is not enforced at runtime.
    /// </summary>
    [NotNull]
    public Type BaseType { get; private set; }
  }

  /// <summary>
  /// Indicates that parameter is handled instantly in method (does not store reference in the execution context for a long time).
  /// <para>Build in cleanup terms, parameter with this attribute can be disposed right after method exit.</para>
  /// </summary>
  [AttributeUsage (AttributeTargets.Parameter)]
  public sealed class InstantHandleAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that method does not have any side effects.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class PureAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that method is source template for macro.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class SourceTemplateAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that method can be used as target for macro.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, AllowMultiple = true)]
  public sealed class MacroAttribute : Attribute
  {
    /// <summary>
    /// Stored as given. Nothing in this file validates or reads it.
    /// </summary>
    public string Expression { get; set; }
    /// <summary>
    /// Any integer is accepted. Its meaning is not defined in this file.
    /// </summary>
    public int Editable { get; set; }
    /// <summary>
    /// Stored as given, with no validation.
    /// </summary>
    public string Target { get; set; }
  }

  /// <summary>
  /// AllowMultiple lets several formats be declared on one assembly. Each format string is stored
  /// verbatim.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
  {
    public AspMvcAreaMasterLocationFormatAttribute(string format)
    {
      Format = format;
    }

    public string Format { get; private set; }
  }

  /// <summary>
  /// Can be repeated on the assembly. The format is stored verbatim.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
  {
    public AspMvcAreaPartialViewLocationFormatAttribute(string format)
    {
      Format = format;
    }

    public string Format { get; private set; }
  }

  /// <summary>
  /// Can be repeated on the assembly. The format is stored verbatim.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
  {
    public AspMvcAreaViewLocationFormatAttribute(string format)
    {
      Format = format;
    }

    public string Format { get; private set; }
  }

  /// <summary>
  /// Can be repeated on the assembly. The format is stored verbatim.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcMasterLocationFormatAttribute : Attribute
  {
    public AspMvcMasterLocationFormatAttribute(string format)
    {
      Format = format;
    }

    public string Format { get; private set; }
  }

  /// <summary>
  /// Can be repeated on the assembly. The format is stored verbatim.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute
  {
    public AspMvcPartialViewLocationFormatAttribute(string format)
    {
      Format = format;
    }

    public string Format { get; private set; }
  }

  /// <summary>
  /// Can be repeated on the assembly. The format is stored verbatim.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcViewLocationFormatAttribute : Attribute
  {
    public AspMvcViewLocationFormatAttribute(string format)
    {
      Format = format;
    }

    public string Format { get; private set; }
  }

  /// <summary>
  /// A parameter-only marker with no members.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcMasterAttribute : Attribute
  {
  }

  /// <summary>
  /// A parameter-only marker with no members.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcModelTypeAttribute : Attribute
  {
  }

  /// <summary>
  /// Can mark a method or a parameter. It carries no data.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
  public sealed class AspMvcPartialViewAttribute : Attribute
  {
  }

  /// <summary>
  /// ASP.NET MVC attribute. Allows disable inspection for MVC views.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
  public sealed class AspMvcSuppressViewErrorAttribute : Attribute
  {
  }

  /// <summary>
  /// A parameter-only marker with no members.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcDisplayTemplateAttribute : Attribute
  {
  }

  /// <summary>
  /// A parameter-only marker with no members.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcEditorTemplateAttribute : Attribute
  {
  }

  /// <summary>
  /// A parameter-only marker with no members.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcTemplateAttribute : Attribute
  {
  }

  /// <summary>
  /// Can mark a method or a parameter. It carries no data.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
  public sealed class AspMvcViewAttribute : Attribute
  {
  }

  /// <summary>
  /// A parameter-only marker with no members.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcViewComponentAttribute : Attribute
  {
  }
}
