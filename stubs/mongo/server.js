// Stand-in for a MongoDB server, for the payments service and its tests: no MongoDB server can be
// had on these machines. It speaks the wire protocol that MongoDB.Driver uses on this service's
// calls (OP_QUERY handshake, then OP_MSG) on 127.0.0.1:27017 and keeps documents in memory, per
// database and collection, until it ends. Filters and update operators are handed to mingo.
const net = require('net');
const { BSON, Long } = require('bson');
const { Query, update } = require('mingo');

const OP_REPLY = 1, OP_QUERY = 2004, OP_MSG = 2013;
const databases = {};
let nextRequestId = 1;

function collection(db, name) {
  databases[db] = databases[db] || {};
  databases[db][name] = databases[db][name] || [];
  return databases[db][name];
}

function helloReply() {
  return {
    ismaster: true, helloOk: true, minWireVersion: 0, maxWireVersion: 17,
    maxBsonObjectSize: 16 * 1024 * 1024, maxMessageSizeBytes: 48000000, maxWriteBatchSize: 100000,
    localTime: new Date(), ok: 1,
  };
}

function matches(filter) {
  const query = new Query(filter || {});
  return (doc) => query.test(doc);
}

function run(command) {
  const name = Object.keys(command)[0];
  const db = command.$db || 'admin';
  switch (name) {
    case 'isMaster': case 'ismaster': case 'hello':
      return helloReply();
    case 'getLastError': case 'endSessions': case 'killCursors': case 'ping':
      return { ok: 1 };
    case 'insert': {
      const docs = collection(db, command.insert);
      docs.push(...command.documents);
      return { n: command.documents.length, ok: 1 };
    }
    case 'find': {
      const docs = collection(db, command.find).filter(matches(command.filter));
      return { cursor: { firstBatch: docs, id: Long.fromNumber(0), ns: `${db}.${command.find}` }, ok: 1 };
    }
    case 'findAndModify': {
      const docs = collection(db, command.findAndModify);
      const doc = docs.find(matches(command.query));
      if (!doc) return { lastErrorObject: { n: 0, updatedExisting: false }, value: null, ok: 1 };
      const before = BSON.deserialize(BSON.serialize(doc));
      update(doc, command.update);
      return { lastErrorObject: { n: 1, updatedExisting: true }, value: command.new ? doc : before, ok: 1 };
    }
    default:
      return { ok: 0, errmsg: `no such command: '${name}'`, code: 59, codeName: 'CommandNotFound' };
  }
}

function header(length, responseTo, opCode) {
  const buffer = Buffer.alloc(16);
  buffer.writeInt32LE(length, 0);
  buffer.writeInt32LE(nextRequestId++, 4);
  buffer.writeInt32LE(responseTo, 8);
  buffer.writeInt32LE(opCode, 12);
  return buffer;
}

// Reads the command of one message and builds the answer in the same form.
function answer(message) {
  const requestId = message.readInt32LE(4);
  const opCode = message.readInt32LE(12);
  if (opCode === OP_QUERY) {
    let offset = message.indexOf(0, 20) + 1 + 8; // flags, collection name, skip and return counts
    const command = BSON.deserialize(message.subarray(offset, offset + message.readInt32LE(offset)));
    const body = BSON.serialize(run(command));
    const reply = Buffer.alloc(20);
    reply.writeInt32LE(1, 16); // numberReturned; flags, cursor id and startingFrom stay 0
    return Buffer.concat([header(16 + 20 + body.length, requestId, OP_REPLY), reply, body]);
  }
  if (opCode === OP_MSG) {
    const flags = message.readUInt32LE(16);
    const end = message.length - (flags & 1 ? 4 : 0);
    let offset = 20, command = {};
    while (offset < end) {
      const kind = message[offset++];
      const size = message.readInt32LE(offset);
      if (kind === 0) {
        Object.assign(command, BSON.deserialize(message.subarray(offset, offset + size)));
      } else {
        const nameEnd = message.indexOf(0, offset + 4);
        const name = message.toString('utf8', offset + 4, nameEnd);
        const documents = [];
        for (let at = nameEnd + 1; at < offset + size; at += message.readInt32LE(at)) {
          documents.push(BSON.deserialize(message.subarray(at, at + message.readInt32LE(at))));
        }
        command[name] = documents;
      }
      offset += size;
    }
    const body = BSON.serialize(run(command));
    const sections = Buffer.alloc(5); // flagBits 0, then section kind 0
    return Buffer.concat([header(16 + 5 + body.length, requestId, OP_MSG), sections, body]);
  }
  throw new Error(`unsupported opcode ${opCode}`);
}

const server = net.createServer((socket) => {
  let pending = Buffer.alloc(0);
  socket.on('data', (data) => {
    pending = Buffer.concat([pending, data]);
    while (pending.length >= 4 && pending.length >= pending.readInt32LE(0)) {
      const length = pending.readInt32LE(0);
      socket.write(answer(pending.subarray(0, length)));
      pending = pending.subarray(length);
    }
  });
  socket.on('error', () => socket.destroy());
});

server.listen(27017, '127.0.0.1', () => console.log('MongoDB stand-in listening on 127.0.0.1:27017'));
