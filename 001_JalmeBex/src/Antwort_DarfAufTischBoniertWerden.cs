// SKELETON: compiles only; to be replaced by the real implementation.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using JalmeBex.Models;

namespace JalmeBex { public class Antwort_DarfAufTischBoniertWerden { public bool Erlaubt {get;set;} public bool NachfrageErforderlich {get;set;} public string AntwortText {get;set;} } }
