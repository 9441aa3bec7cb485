using System;
using Bounce;
using JalreLor;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using Unity.Mathematics;

public static class TranslationFileParser {
  internal class SectionHeader {
    public readonly NGuid Id;
    public readonly string Path;
    public readonly BList<TranslationParameter> Parameters;

    public SectionHeader(NGuid id, string path, BList<TranslationParameter> parameters) {
      Id = id;
      Path = path;
      Parameters = parameters;
    }
  }

  internal class SectionBody {
    public readonly SectionContext Context;
    public readonly SourceText SourceText;
    public readonly Translation Translation;

    public SectionBody(SectionContext context, SourceText sourceText,
          Translation translation) {
      Context = context;
      SourceText = sourceText;
      Translation = translation;
    }
  }

  internal class SectionContext {
    public readonly string Text;

    public SectionContext(string text) {
      Text = text;
    }
  }

  internal class Translation {
    public readonly string Text;

    public Translation(string text) {
      Text = text;
    }
  }

  internal class SourceText {
    public readonly string Text;

    public SourceText(string text) {
      Text = text;
    }
  }

  internal class TranslationParameter {
    public readonly int paramNum;
    public readonly string Type;
    public readonly string ParamName;

    public TranslationParameter(int paramNum, string type, string paramName) {
      this.paramNum = paramNum;
      Type = type;
      ParamName = paramName;
    }
  }

  internal class TranslationFile {
    public readonly FileHeader FileHeader;
    public readonly BList<TranslationSection> TranslationSections;

    public TranslationFile(FileHeader fileHeader, BList<TranslationSection> translationSections) {
      FileHeader = fileHeader;
      TranslationSections = translationSections;
    }
  }

  public class FileHeader {
    public readonly string Target;
    public readonly LanguageDesignator Language;
    public readonly string LanguageName;
    public readonly string License;
    public readonly string Authors;

    public FileHeader(string target, LanguageDesignator language, string languageName, string license, string authors) {
      Target = target;
      Language = language;
      LanguageName = languageName;
      License = license;
      Authors = authors;
    }
  }

  internal class TranslationSection {
    public readonly SectionHeader Header;
    public readonly SectionBody Body;

    public TranslationSection(TranslationFileParser.SectionHeader header, TranslationFileParser.SectionBody body) {
      Header = header;
      Body = body;
    }
  }

  internal class ParseError {
    public readonly string Message;

    public ParseError(string message) {
      Message = message;
    }
  }


  private const string TEST_TEXT_2 = @"target: talespire
language: nb-NO
language-name: Norwegian Bokmål

------------------------------------------------------------

id: 10a41bd3-f2c9-4f2a-903b-2947818c5cfc
path: SystemMessages/Cancel

## source text: Cancel
## translation: Kansellere

------------------------------------------------------------

id: b47b923a-93a7-4291-8a6a-4b7488b1f2f9
path: SystemMessages/Ok

## source text: Ok
## translation: Ok

------------------------------------------------------------

id: 334b5cbc-3cc9-4096-aab3-aaa3dbd480a5
path: SystemMessages/ResetKeyBidningDesc

## source text: This will reset all key bindings to it's default setting.
## translation: Dette vil tilbakestille taster du har satt opp

------------------------------------------------------------

id: 0951ccdc-cf14-4719-b4c1-c855a8d5f8e2
path: TutorialStingTable/CAT_Building

## source text: Building
## translation: Bygging

------------------------------------------------------------

id: c7a4d36b-c4df-44a7-9c79-dd59f496794f
path: TutorialStingTable/CAT_Movement

## source text: Overview
## translation: Bevegelse

------------------------------------------------------------

id: e466626f-4283-47f5-a732-661551698788
path: TutorialStingTable/TITLE_BasicCameraMove

## source text: Basic Camera Movement
## translation: Kamera Bevegelser

------------------------------------------------------------

id: e12f258c-f986-48de-b276-98b3dc67bb66
path: TutorialStingTable/TITLE_BasicCameraVerticalMove

## source text: Vertical Camera Movement
## translation: Vertikal Kamera Bevegelse

------------------------------------------------------------

id: 3f51894d-bf35-466d-93d6-66204398f72c
path: TutorialStingTable/TUT_BasicCameraMove

## source text: You can pan the camera around by holding [0] or with [1]. The Camera can also be rotated holding [2] or [3] on the keyboard.

You can move camera vertically by moving the white pin on the right side of the screen. You can hold [4] while moving [0] or by pressing [5]
## translation: Du kan flytte kameraet ved å holde [0] eller ved å trykke [1]. Kamera kan også roteres ved å holde [2] eller trykke [3] på tastaturet

------------------------------------------------------------

id: f592ae62-1b5d-4be7-9099-d45237292945
path: UIStrings/Building

## source text: Building
## translation: Bygging

------------------------------------------------------------

id: 522fc38e-452c-46ee-8bfc-f1c2c963df84
path: UIStrings/BuildMode

## source text: Build Mode
## translation: Bygging Modus

------------------------------------------------------------

id: e11cf688-3738-41d3-9564-a2d635cd32a8
path: UIStrings/ResetToDefault

## source text: Reset to Default
## translation: Tilbake til Standard";

  private const string TEST_TEXT_1 = @"target: talespire
language: nb-NO
language-name: Norwegian Bokmål

------------------------------------------------------------

id: b7986789-0a28-40a5-a402-cb814e4c9726
path: TutorialStingTable/TUT_BasicCameraMove

## context:

n/a

## source text:

You can pan the camera around by holding [0] or with [1]. The Camera can also be rotated holding [2] or [3] on the keyboard.

You can move camera vertically by moving the white pin on the right side of the screen. You can hold [4] while moving [0] or by pressing [5]

## translation:

Du kan flytte kameraet ved å holde [0] eller ved å trykke [1]. Kamera kan også roteres ved å holde [2] eller trykke [3] på tastaturet

------------------------------------------------------------

id: e2839d46-01d2-4595-800d-755d0079a274
path: TutorialStingTable/TITLE_BasicCameraVerticalMove

## source text: Vertical Camera Movement
## translation: Vertikal Kamera Bevegelse

------------------------------------------------------------

id: 983a03e3-2366-4057-b15f-11b0487f33de
path: Test/Thing
parameters:
0. [text] attacker name
1. [text] target name
2. [gender] attacker gender
3. [gender] target gender

## source text:

{0} would like to attack {1}

## translation: {0} vil gjerne angripe {1}

------------------------------------------------------------";


  internal static TranslationFile ParseFile(ReadOnlySpan<char> src, BList<ParseError> errors) {
    ParseFileHeader(src, errors, out var fileHeader, out src);

    var sections = new BList<TranslationSection>(10);

    ParseBody(src, errors, sections);

    return new TranslationFile(fileHeader, sections);
  }

  
  
  static ReadOnlySpan<char> NextSection(ReadOnlySpan<char> src, out ReadOnlySpan<char> rest) {
    var splitPos = src.IndexOf("------------------------------------------------------------");
    if (splitPos == -1) {
      rest = src.Slice(src.Length);
      splitPos = src.Length;
    } else {
      rest = src.Slice(splitPos + "------------------------------------------------------------".Length);
    }

    return src.Slice(0, splitPos);
  }

  internal static FileHeader ParseFileHeader(ReadOnlySpan<char> src, BList<ParseError> errors) {
    ParseFileHeader(src, errors, out var header, out _);
    return header;
  }
  
  static void ParseFileHeader(ReadOnlySpan<char> src, BList<ParseError> errors, 
        out FileHeader fileHeader, out ReadOnlySpan<char> rest) {

    var decls = NextSection(src, out rest);

    string target = null;
    LanguageDesignator language = default;
    string languageName = null;
    string license = null;
    string authors = null;

    var enumerator = SpanHelpers.GetLineEnumerator(decls);
    while (enumerator.MoveNext()) {
      if (enumerator.Current.IsEmpty) {
        continue;
      }
     
      var colonIndex = enumerator.Current.IndexOf(':');
      if (colonIndex == -1) {
        errors.Add(new ParseError($"Invalid header pair '{enumerator.Current.ToString()}'"));
        continue;
      }
      
      var keySpan = enumerator.Current.Slice(0, colonIndex).Trim();
      var value = enumerator.Current.Slice(colonIndex + 1).Trim().ToString();

      if (keySpan.SequenceEqual("target")) {
        if (target == null) {
          target = value;
        } else {
          errors.Add(new ParseError("Double definition of 'target'"));
        }
      } else if (keySpan.SequenceEqual("language")) {
        if (!language.Equals(default)) {
          errors.Add(new ParseError("Double definition of 'language'"));
        } else {
          if (!LanguageDesignator.TryParse(value, out language)) {
            errors.Add(new ParseError($"Unknown language code '{value}'"));
          }
        }
      } else if (keySpan.SequenceEqual("language-name")) {
        if (languageName == null) {
          languageName = value;
        } else {
          errors.Add(new ParseError("Double definition of 'language-name'"));
        }
      } else if (keySpan.SequenceEqual("license")) {
        if (license == null) {
          license = value;
        } else {
          errors.Add(new ParseError("Double definition of 'license'"));
        }
      } else if (keySpan.SequenceEqual("authors")) {
        if (authors == null) {
          authors = value;
        } else {
          errors.Add(new ParseError("Double definition of 'authors'"));
        }
      } else {  
        errors.Add(new ParseError($"Unknown header pair '{enumerator.Current.ToString()}'"));
      }
    }

    if (target == null) {
      errors.Add(new ParseError($"No target specified"));
    }

    fileHeader = errors.Length > 0 ? null : new FileHeader(target, language, languageName, license, authors);
  }

  static void ParseBody(ReadOnlySpan<char> src, BList<ParseError> errors, BList<TranslationSection> sections) {
    while (!src.IsEmpty) {
      var section = NextSection(src, out src);

      ParseSection(section, errors, out var parsedSection);

      if (parsedSection != null) {
        sections.Add(parsedSection);
      }
    }
  }

  static void ParseSection(ReadOnlySpan<char> src, BList<ParseError> errors, out TranslationSection section) {
    ParseSectionHeader(src, errors, out var header, out var rest);
    if (header == null) {
      section = null;
      return;
    }
    ParseSectionBody(rest, errors, out var body);

    section = new TranslationSection(header, body);
  }
  
  enum BlockKind {
    Context = 1,
      
    SourceText = 2,
      
    Translation = 3,
  }
  
  static void ParseSectionBody(ReadOnlySpan<char> sectionBodySpan, BList<ParseError> errors, out SectionBody body) {
    BDebug.AssertHard(sectionBodySpan.StartsWith("## "));

    SectionContext context = null;
    
    SourceText sourceText = null;
    
    Translation translation = null;

    int textStartIndex = -1;
    var blockKind = default(BlockKind);

    void CloseBlock(in SpanLineEnumerator lineEnumerator, ReadOnlySpan<char> sectionBodySpan) {
      var data = sectionBodySpan.Slice(textStartIndex, lineEnumerator.CurrentIndex - textStartIndex).Trim();

      switch (blockKind) {
        case BlockKind.Context: {
          context = new SectionContext(data.ToString());
          break;
        }

        case BlockKind.SourceText: {
          sourceText = new SourceText(data.ToString());
          break;
        }
        
        case BlockKind.Translation: {
          translation = new Translation(data.ToString());
          break;
        }
        
        default:
          throw new ArgumentException($"Invalid block kind: {blockKind.ToString()}");
      }

      blockKind = default;
    }
      
    var lineEnumerator = SpanHelpers.GetLineEnumerator(sectionBodySpan);
    while (lineEnumerator.MoveNext()) {
      var line = lineEnumerator.Current;
      var isHeadingLine = line.StartsWith("## ");
      if (isHeadingLine) {
        if (textStartIndex != -1) {
          CloseBlock(lineEnumerator, sectionBodySpan);
        }

        if (isHeadingLine) {
          var colonIndex = line.IndexOf(':');
          if (colonIndex == -1) {
            errors.Add(new ParseError("Malformed section header (missing colon): '" + line.ToString() + "'"));
            blockKind = default;
            textStartIndex = -1;
          } else {
            textStartIndex = lineEnumerator.CurrentIndex + colonIndex + 1;
            var span = line.Slice("## ".Length, colonIndex - "## ".Length).Trim();
            if (span.SequenceEqual("context")) {
              blockKind = BlockKind.Context;
            } else if (span.SequenceEqual("source text")) {
              blockKind = BlockKind.SourceText;
            } else if (span.StartsWith("translation")) {
              if (span.Slice("translation".Length).Length == 0) {
                blockKind = BlockKind.Translation;
              } else {
                errors.Add(new ParseError("Malformed translation pattern: '" + line.ToString() + "'"));
                textStartIndex = -1;
              }
            } else {
              errors.Add(new ParseError("Unknown section heading: '" + line.ToString() + "'"));
              textStartIndex = -1;
            }
          }
        }
      }
    }

    if (textStartIndex != -1) {
      CloseBlock(lineEnumerator, sectionBodySpan);
    }

    if (sourceText == null) {
      body = null;
      errors.Add(new ParseError("Source text missing from section:\n" + sectionBodySpan.ToString()));
    } else {
      body = new SectionBody(context, sourceText, translation);
    }
  }

  static void ParseSectionHeader(ReadOnlySpan<char> span, BList<ParseError> errors, 
        out SectionHeader sectionHeader, out ReadOnlySpan<char> rest) {
    var sourceTextIndex = IndexOfLineStartingWith(span, "## ");
    if (sourceTextIndex == -1) {
      errors.Add(new ParseError("Malformed segment. Missing '##  source text:'\n" + span.ToString()));
      
      sectionHeader = null;
      rest = default;
      return;
    }

    var headerSpan = span.Slice(0, sourceTextIndex);
    rest = span.Slice(sourceTextIndex);
    
    var id = new NGuid();
    string path = null;
    BList<TranslationParameter> parameters = null;
    int parameterNumber = -1;

    var enumerator = SpanHelpers.GetLineEnumerator(headerSpan);
    while (enumerator.MoveNext()) {
      var current = enumerator.Current;
      if (current.Length == 0) {
        continue;
      }

      if (parameterNumber != -1) {
        var dot = current.IndexOf('.');
        if (dot == -1) {
          parameterNumber = -1;
        } else {
          var paramIndex = current.Slice(0, dot).Trim();
          var paramBody = current.Slice(dot + 1).Trim();
          
          if (int.TryParse(paramIndex, out var parsedIndex)) {
            if (parsedIndex == parameterNumber) {
              if (TryParseParam(paramBody, out var type, out var paramName, out var parseError)) {
                parameters.Add(new TranslationParameter(parsedIndex, type, paramName));
              } else {
                errors.Add(parseError);
              }
            } else {
              errors.Add(new ParseError("Out of order parameters:\n" + headerSpan.ToString()));
            }

            parameterNumber++;
          } else {
            errors.Add(new ParseError("Missing or malformed parameter index '" + paramIndex.ToString() + "'"));
          }

          continue;
        }
      }

      var colonIndex = current.IndexOf(':');
      if (colonIndex == -1) {
        errors.Add(new ParseError("Malformed section header pair (missing colon) " + current.ToString()));
        continue;
      }
      
      var headerKeySpan = current.Slice(0, colonIndex).Trim();
      var headerValueSpan = current.Slice(colonIndex + 1).Trim();

      if (headerKeySpan.SequenceEqual("id")) {
        if (id != NGuid.Empty) {
          errors.Add(new ParseError("Duplicate definition of 'id' in section header.\n" + headerSpan.ToString()));
        } else {
          if (!NGuid.TryParse(headerValueSpan, out id)) {
            errors.Add(new ParseError("Failed to parse section id '" + headerValueSpan.ToString() + "'"));
            id = new NGuid(new uint4(uint.MaxValue));
          }
        }
      } else if (headerKeySpan.SequenceEqual("path")) {
        if (path != null) {
          errors.Add(new ParseError("Duplicate definition of 'path' in section header.\n" + headerSpan.ToString()));
        } else {
          path = headerValueSpan.ToString();
        }
      } else if (headerKeySpan.SequenceEqual("parameters")) {
        if (parameters != null) {
          errors.Add(new ParseError("Duplicate definition of 'parameters' in section header.\n" + headerSpan.ToString()));
        } else {
          parameters = new BList<TranslationParameter>(10);
          if (headerValueSpan.Length != 0) {
            errors.Add(new ParseError("Malformed parameters heading: '" + current.ToString()));
          }

          parameterNumber = 0;
        }
      }
    }

    sectionHeader = new SectionHeader(id, path, parameters);
  }

  static bool TryParseParam(ReadOnlySpan<char> paramSpan, out string type, out string paramName, out ParseError error) {
    paramSpan = paramSpan.Trim();

    var paramTypeEndIndex = paramSpan.IndexOf(']');
    if (paramSpan.IsEmpty || paramSpan[0] != '[' || paramTypeEndIndex == -1) {
      type = null;
      paramName = null;
      error = new ParseError("Incorrectly formatted parameter '" + paramSpan.ToString() + "'");

      return false;
    }

    var paramTypeSpan = paramSpan.Slice(1, paramTypeEndIndex - 1);

    if (!TryParseType(paramTypeSpan, out type)) {
      type = null;
      paramName = null;
      error = new ParseError("Invalid parameter type '" + paramTypeSpan.ToString() + "'");
      
      return false;
    }

    error = null;
    paramName = paramSpan.Slice(paramTypeEndIndex + 1).Trim().ToString();
    
    return true;
  }

  static bool TryParseType(ReadOnlySpan<char> typeSpan, out string type) {
    type = typeSpan.ToString();
    return true;
  }
  
  static int IndexOfLineStartingWith(ReadOnlySpan<char> span, ReadOnlySpan<char> toMatch) {
    var enumerator = SpanHelpers.GetLineEnumerator(span);
    while (enumerator.MoveNext()) {
      if (enumerator.Current.StartsWith(toMatch)) {
        return enumerator.CurrentIndex;
      }
    }
    return -1;
  }
}
