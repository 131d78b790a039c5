// SKELETON: compiles only; to be replaced by the real implementation.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using JalmeBex.Models;

namespace JalmeBex.Funk { public static class AsynchronousClient { public static Task<string> AnfrageAnKasseAsync(string s) => Task.FromResult(string.Empty); } }
