// Part of the EntityFramework.Firebird stand-in: the Firebird 3 types that the model maps to.
using System;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Text;
using System.Xml;

namespace EntityFramework.Firebird
{
    public class FbProviderManifest : DbXmlEnabledProviderManifest
    {
        public const string Token = "3";
        private const int MaxVarcharLength = 8191;

        private const string ManifestXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<ProviderManifest Namespace=""Firebird"" xmlns=""http://schemas.microsoft.com/ado/2006/04/edm/providermanifest"">
  <Types>
    <Type Name=""smallint"" PrimitiveTypeKind=""Int16"" />
    <Type Name=""int"" PrimitiveTypeKind=""Int32"" />
    <Type Name=""bigint"" PrimitiveTypeKind=""Int64"" />
    <Type Name=""float"" PrimitiveTypeKind=""Single"" />
    <Type Name=""double"" PrimitiveTypeKind=""Double"" />
    <Type Name=""decimal"" PrimitiveTypeKind=""Decimal"">
      <FacetDescriptions>
        <Precision Minimum=""1"" Maximum=""18"" DefaultValue=""18"" Constant=""false"" />
        <Scale Minimum=""0"" Maximum=""18"" DefaultValue=""4"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""boolean"" PrimitiveTypeKind=""Boolean"" />
    <Type Name=""timestamp"" PrimitiveTypeKind=""DateTime"">
      <FacetDescriptions>
        <Precision Minimum=""0"" Maximum=""4"" DefaultValue=""4"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""varchar"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength Minimum=""1"" Maximum=""8191"" DefaultValue=""8191"" Constant=""false"" />
        <Unicode DefaultValue=""true"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""char"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength Minimum=""1"" Maximum=""8191"" DefaultValue=""1"" Constant=""false"" />
        <Unicode DefaultValue=""true"" Constant=""true"" />
        <FixedLength DefaultValue=""true"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""clob"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength DefaultValue=""2147483647"" Constant=""true"" />
        <Unicode DefaultValue=""true"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""blob"" PrimitiveTypeKind=""Binary"">
      <FacetDescriptions>
        <MaxLength DefaultValue=""2147483647"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
  </Types>
</ProviderManifest>";

        public FbProviderManifest() : base(XmlReader.Create(new StringReader(ManifestXml)))
        {
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // Every information type throws here, whereas the real provider returns its store
            // schema definition and mapping documents, so tools that ask for them fail against
            // this stub.
            throw new NotSupportedException($"The Firebird provider has no {informationType}");
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var storePrimitive = (PrimitiveType)storeType.EdmType;
            var edmPrimitive = PrimitiveType.GetEdmPrimitiveType(storePrimitive.PrimitiveTypeKind);
            switch (storePrimitive.Name)
            {
                case "varchar":
                case "char":
                    return TypeUsage.CreateStringTypeUsage(edmPrimitive, true, storePrimitive.Name == "char", MaxLength(storeType) ?? MaxVarcharLength);
                case "clob":
                    return TypeUsage.CreateStringTypeUsage(edmPrimitive, true, false);
                case "blob":
                    return TypeUsage.CreateBinaryTypeUsage(edmPrimitive, false);
                case "decimal":
                    return TypeUsage.CreateDecimalTypeUsage(edmPrimitive, FacetByte(storeType, PrecisionFacetName) ?? 18, FacetByte(storeType, ScaleFacetName) ?? 4);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edmPrimitive);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            switch (kind)
            {
                case PrimitiveTypeKind.Boolean: return Default("boolean");
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.Int16: return Default("smallint");
                case PrimitiveTypeKind.Int32: return Default("int");
                case PrimitiveTypeKind.Int64: return Default("bigint");
                case PrimitiveTypeKind.Single: return Default("float");
                case PrimitiveTypeKind.Double: return Default("double");
                case PrimitiveTypeKind.DateTime: return Default("timestamp");
                case PrimitiveTypeKind.Decimal:
                    return TypeUsage.CreateDecimalTypeUsage(StoreTypeNameToStorePrimitiveType["decimal"],
                        FacetByte(edmType, PrecisionFacetName) ?? 18, FacetByte(edmType, ScaleFacetName) ?? 4);
                case PrimitiveTypeKind.Binary:
                    return TypeUsage.CreateBinaryTypeUsage(StoreTypeNameToStorePrimitiveType["blob"], false);
                case PrimitiveTypeKind.String:
                    int? maxLength = MaxLength(edmType);
                    if (maxLength == null || maxLength > MaxVarcharLength)
                    {
                        return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["clob"], true, false);
                    }
                    bool fixedLength = edmType.Facets.TryGetValue(FixedLengthFacetName, false, out Facet facet) && facet.Value is bool b && b;
                    return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType[fixedLength ? "char" : "varchar"], true, fixedLength, maxLength.Value);
                default:
                    // Every kind not listed, such as Guid, throws here, whereas the real provider
                    // maps more EDM kinds to Firebird types.
                    throw new NotSupportedException($"The Firebird provider does not map {kind}");
            }
        }

        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            escapeCharacter = '\\';
            return true;
        }

        public override string EscapeLikeArgument(string argument)
        {
            var escaped = new StringBuilder();
            foreach (char c in argument)
            {
                if (c == '\\' || c == '%' || c == '_')
                {
                    escaped.Append('\\');
                }
                escaped.Append(c);
            }
            return escaped.ToString();
        }

        public override bool SupportsInExpression() => true;

        private TypeUsage Default(string name) => TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType[name]);

        private static int? MaxLength(TypeUsage type)
        {
            return type.Facets.TryGetValue(MaxLengthFacetName, false, out Facet facet) && !facet.IsUnbounded && facet.Value != null
                ? (int?)Convert.ToInt32(facet.Value) : null;
        }

        private static byte? FacetByte(TypeUsage type, string name)
        {
            return type.Facets.TryGetValue(name, false, out Facet facet) && !facet.IsUnbounded && facet.Value != null
                ? (byte?)Convert.ToByte(facet.Value) : null;
        }
    }
}
