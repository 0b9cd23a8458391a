using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class LevelVulcantTests : LevelTest {
}
