using System;
using System.Reflection;
using System.Runtime.InteropServices;


public static class AssemblyInfo
{
    #region Assembly Attribute Accessors

    public static string AsmName
    {
        get {
            try {
                return Assembly.GetCallingAssembly().GetName().Name;
            }
            catch (Exception) {
                return String.Empty;
            }
        }
    }


    public static string AsmFQName
    {
        get {
            try {
                return Assembly.GetCallingAssembly().GetName().FullName;
            }
            catch (Exception) {
                return String.Empty;
            }
        }
    }
    
    public static string CodeBase
    {
        get {
            try {
                return Assembly.GetCallingAssembly().CodeBase;
            }
            catch (Exception) {
                return String.Empty;
            }
        }
    }
    

    public static string Trademark {
        get {
            try {
                Type myType = typeof(AssemblyTrademarkAttribute);
                AssemblyTrademarkAttribute myAttribute = (AssemblyTrademarkAttribute)Attribute.GetCustomAttribute(Assembly.GetCallingAssembly(), myType);
                return myAttribute.Trademark;
            } catch(Exception) {
                return String.Empty;
            }
        } 
    }

    
    public static string Copyright {
        get {
            try
            {
                Type myType = typeof(AssemblyCopyrightAttribute);
                AssemblyCopyrightAttribute myAttribute = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetCallingAssembly(), myType);
                return myAttribute.Copyright;
            }
            catch (Exception)
            {
                return String.Empty;
            }
        } 
    }


    public static string Company {
        get {
            try
            {
                Type myType = typeof(AssemblyCompanyAttribute);
                AssemblyCompanyAttribute myAttribute = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetCallingAssembly(), myType);
                return myAttribute.Company;    
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }
    }
    
    
    public static string Description {
        get {
            try {
                Type myType = typeof(AssemblyDescriptionAttribute);
                AssemblyDescriptionAttribute myAttribute = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(Assembly.GetCallingAssembly(), myType);
                return myAttribute.Description;   
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }
    }
    
    
    public static string Product {
        get {
            try {
                Type myType = typeof(AssemblyProductAttribute);
                AssemblyProductAttribute myAttribute = (AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetCallingAssembly(), myType);
                return myAttribute.Product;   
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }
    }
    
   
    public static string Title {
        get {
            try {
                Type myType = typeof(AssemblyTitleAttribute);
                AssemblyTitleAttribute myAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetCallingAssembly(), myType);
                return myAttribute.Title;   
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }
    }
    
    
    public static string Version {
        get {
            try {
                return Assembly.GetCallingAssembly().GetName().Version.ToString();
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }
    }


    public static string Guid {
        get {
            try {
                object[] attributeArray = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(GuidAttribute), true);
                GuidAttribute guidAttribute = (GuidAttribute)attributeArray[0];
                return guidAttribute.Value;
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }
    }
    
    public static string DefaultLanguage
    {
        get
        {
            try
            {
                Type myType = typeof(System.Resources.NeutralResourcesLanguageAttribute);
                var myAttribute = (System.Resources.NeutralResourcesLanguageAttribute)Attribute.GetCustomAttribute(Assembly.GetCallingAssembly(), myType);
                return myAttribute.CultureName;
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }
    }
    #endregion
}
